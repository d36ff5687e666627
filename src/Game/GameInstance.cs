/*
 * Holds game-wide settings as static fields and stores some of them in Unity PlayerPrefs.
 * LoadSetting reads each stored key over its default and then applies the volume; SaveSetting
 * writes them back. Booleans are stored as strings and read back with bool.Parse, while volume is
 * stored as a float and betray level as an int. FirstEntry, DebugMode, UseExternalData and
 * FightSpeed are never stored, so they last only for the running session.
 */
using System;
using Ez.Data;
using Game.Core;
using Game.Data;
using Game.Logic;
using Object = UnityEngine.Object;

namespace Game
{
    internal class GameInstance
    {
        public static bool FirstEntry;
        public static Difficulty PlayedDifficulty
        {
            get
            {
                // With no stored value, the result is Pawn.
                var result = Difficulty.Pawn;
                if (UnityEngine.PlayerPrefs.HasKey("PlayedDifficulty"))
                {
                    result = (Difficulty)UnityEngine.PlayerPrefs.GetInt("PlayedDifficulty");
                }
                return result;
            }
            set
            {
                // The stored difficulty only rises. Setting one at or below the recorded value
                // writes nothing.
                if (value > PlayedDifficulty)
                {
                    UnityEngine.PlayerPrefs.SetInt("PlayedDifficulty", (int)value);
                }
            }
        }
        public static bool DebugMode;
        public static bool UseExternalData;
        public static int FightSpeed = 1;
        public static bool Music = true;
        public static bool MapLine;
        public static bool GeneralNeverDie;
        public static float Volume = 0.6f;
        public static int BetrayLevel = 1;
        public static bool SpecialGeneral = true;
        public static void LoadSetting()
        {
            if (UnityEngine.PlayerPrefs.HasKey("Music"))
            {
                Music = bool.Parse(UnityEngine.PlayerPrefs.GetString("Music"));
            }
            if (UnityEngine.PlayerPrefs.HasKey("MapLine"))
            {
                MapLine = bool.Parse(UnityEngine.PlayerPrefs.GetString("MapLine"));
            }
            if (UnityEngine.PlayerPrefs.HasKey("GeneralNeverDie"))
            {
                GeneralNeverDie = bool.Parse(UnityEngine.PlayerPrefs.GetString("GeneralNeverDie"));
            }
            if (UnityEngine.PlayerPrefs.HasKey("SpecialGeneral"))
            {
                SpecialGeneral = bool.Parse(UnityEngine.PlayerPrefs.GetString("SpecialGeneral"));
            }
            if (UnityEngine.PlayerPrefs.HasKey("Volumn"))
            {
                Volume = UnityEngine.PlayerPrefs.GetFloat("Volumn");
            }
            if (UnityEngine.PlayerPrefs.HasKey("BetrayLevel"))
            {
                BetrayLevel = UnityEngine.PlayerPrefs.GetInt("BetrayLevel");
            }
            // The volume is applied even when no key was stored, using the 0.6 default.
            AlleriaUnity.SetGlobalAudioVolume(Volume);
        }
        public static void SaveSetting()
        {
            // These keys must match the ones LoadSetting reads; a key renamed only on one side
            // falls back to its default on the next load.
            UnityEngine.PlayerPrefs.SetString("Music", Music.ToString());
            UnityEngine.PlayerPrefs.SetString("MapLine", MapLine.ToString());
            UnityEngine.PlayerPrefs.SetString("GeneralNeverDie", GeneralNeverDie.ToString());
            UnityEngine.PlayerPrefs.SetString("SpecialGeneral", SpecialGeneral.ToString());
            UnityEngine.PlayerPrefs.SetFloat("Volumn", Volume);
            UnityEngine.PlayerPrefs.SetInt("BetrayLevel", BetrayLevel);
        }
        public static void RecycleResource()
        {
            AlleriaUnity.ClearCache();
        }
    }
}
