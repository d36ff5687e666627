/*
 * Tracks one adventure at a time in the static Current field. Start stores it, Choice records the
 * general met, the choice and a related id, and Close applies that choice's effect, counts the
 * adventure and clears Current. Calls must come in that order, because Choice and Close
 * dereference Current, which is null before Start and after Close.
 */
using System;
using System.Linq;
using Game.Data;
using Game.Logic;
using UnityEngine;
using DataExtension = Game.Data.DataExtension;
using Random = UnityEngine.Random;

namespace Game.Logic
{
    public class Adventure
    {
        public static Adventure Current;

        public Adventure()
        {
        }

        #region Auto prop

        public City AdventureCity { get; set; }
        public YearMonth StartTime { get; set; }
        public General AdventureGeneral { get; set; }
        public General MeetGeneral { get; private set; }
        public AdventureChoice FinalChoice { get; private set; }
        public short RelateId { get; private set; }
        #endregion

        public static void Start(Adventure adventure)
        {
            Current = adventure;
        }

        public static void Choice(General meetGeneral, AdventureChoice choice, short id)
        {
            Current.MeetGeneral = meetGeneral;
            Current.FinalChoice = choice;
            Current.RelateId = id;
        }

        /// <summary>
        /// 应用奇遇的效果。
        /// </summary>
        public static void Close()
        {
            var general = Current.MeetGeneral;
            var choice = Current.FinalChoice;
            // NoReaction, or no met general, skips both the effect and the adventure count, but
            // Current is still cleared.
            if (choice != AdventureChoice.NoReaction && general != null)
            {
                switch (choice)
                {
                    case AdventureChoice.UpgradeGeneral:
                        // The level is raised only below 12. A level-12 general gains nothing,
                        // though the adventure still counts.
                        if (general.Level < 12)
                        {
                            general.UpgradeTo(general.Level + 1);
                        }
                        break;
                    case AdventureChoice.RollArmyType:
                        // Draws from every ArmyType except None and the general's current type, so
                        // the new type differs from the old one.
                        var armyTypes =
                            Enum.GetValues(typeof(ArmyType)).OfType<ArmyType>().Where(
                                type => type != ArmyType.None && type != general.ArmyType).ToArray();
                        general.ArmyType = GameMath.RandomItem(armyTypes);
                        break;
                    case AdventureChoice.RecallDeadGeneral:
                        // RelateId holds the dead general's id. The fee is charged to the met
                        // general's city only when that city has enough gold and the id resolves;
                        // otherwise nothing is charged.
                        var fee = GetRecallDeadGeneralFee();
                        if (general.GetCity().Gold >= fee)
                        {
                            var deadGeneral = GameData.GetGeneralById(Current.RelateId);
                            if (deadGeneral != null)
                            {
                                general.GetCity().Gold -= fee;
                                general.GetCity().GetGeneral(deadGeneral);
                            }
                        }
                        break;
                    case AdventureChoice.ForgetSkill4:
                        // Each forget choice removes the first skill of its tier (normal, advanced
                        // or super) in the general's list, and does nothing if he has none.
                        var skill = general.Skills.FirstOrDefault(s => s.IsNormal);
                        if (skill != null)
                        {
                            general.RemoveSkill(skill.Id);
                        }
                        break;
                    case AdventureChoice.ForgetSkill8:
                        var advSkill = general.Skills.FirstOrDefault(s => s.IsAdvanced);
                        if (advSkill != null)
                        {
                            general.RemoveSkill(advSkill.Id);
                        }
                        break;
                    case AdventureChoice.ForgetSkill12:
                        var superSkill = general.Skills.FirstOrDefault(s => s.IsSuper);
                        if (superSkill != null)
                        {
                            general.RemoveSkill(superSkill.Id);
                        }
                        break;
                }
                GameData.GetGamePlay().AdventureCount++;
            }
            Current = null;
        }

        public static int GetRecallDeadGeneralFee()
        {
            // With RateSmallToBig at 3 the fee is 2000, and a rate of 1 makes the recall free.
            return (GameDifficulty.RateSmallToBig - 1) * 1000;
        }
    }
}
