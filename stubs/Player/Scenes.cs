/*
 * Stand-in for the Unity scenes and prefabs (the player's scene table). Each scene's root is a
 * GameObject "Canvas" tagged "Root" that holds a Canvas and the scene's driver scripts from src/,
 * with the few children whose components or button handlers the scene file would have set in the
 * editor. Prefabs made from a blank placeholder get their editor-wired buttons when their
 * controller is added (Wire). Everything else is found or created by the game's own code.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Scenes
    {
        /// <summary>Skill buttons on the general panel.</summary>
        private const int SKILL_BUTTONS = 8;

        /// <summary>Betrayal levels on the settings panel.</summary>
        private const int BETRAY_LEVELS = 4;

        /// <summary>The keys the generals list sorts by, one header button each.</summary>
        private static readonly string[] SORT_KEYS = { "Score", "Force", "Intelligence", "Morality", "Manage", "Military" };

        public static readonly string[] Names = { "Title", "Select", "Main", "Battle", "End", "Fight", "Duel" };

        /// <summary>The scene loaded or added last.</summary>
        public static string Last;

        /// <summary>Builds the root of the named scene.</summary>
        public static GameObject Build(string name)
        {
            Last = name;
            var root = new GameObject("Canvas");
            root.tag = "Root";
            root.AddComponent<Canvas>();
            // As in a loaded scene, every component is in place before the first Awake.
            root.SetActive(false);
            switch (name)
            {
                case "Title":
                    // The scenario panel hides itself on Awake; its difficulty toggles, one per
                    // difficulty from Pawn (1) to God (5), form one group.
                    var palScenario = Child(root, "palScenario", true);
                    var group = palScenario.transform.Find("Difficulty").GetComponent<ToggleGroup>();
                    for (var d = Game.Logic.Difficulty.Pawn; d <= Game.Logic.Difficulty.God; d++)
                    {
                        var toggle = Child(group.gameObject, d.ToString(), true);
                        toggle.GetComponent<Toggle>().group = group;
                        toggle.GetComponent<Text>().text = Game.Data.DataExtension.GetDescription(d);
                    }
                    palScenario.AddComponent<ScenarioSelectController>();
                    var title = root.AddComponent<Title>();
                    OnClick(root, "palBack/Functions/NewGame", title.NewGame);
                    OnClick(root, "palBack/Functions/LoadGame", title.LoadGame);
                    OnClick(root, "palBack/Functions/Setting", title.ShowSetting);
                    OnClick(root, "palBack/Functions/ReportRecord", title.ReportRecord);
                    OnClick(root, "palBack/Functions/Exit", title.ExitGame);
                    OnClick(root, "palBack/BattleLoad", title.LoadBattle);
                    break;
                case "Select":
                    // The custom ruler's Man and Woman toggles form one group.
                    var sex = Child(root, "KingMake/Sex", true).GetComponent<ToggleGroup>();
                    foreach (var s in new[] { "Man", "Woman" }) Child(sex.gameObject, s, true).GetComponent<Toggle>().group = sex;
                    Child(root, "KingMake", true).AddComponent<KingMakeController>();
                    var select = Child(root, "palSelect", true).AddComponent<Select>();
                    select.Difficulty = new Sprite[5];
                    for (int i = 0; i < select.Difficulty.Length; i++) select.Difficulty[i] = Resources.Load<Sprite>("Select/Difficulty" + (i + 1));
                    OnClick(select.gameObject, "Start", select.StartGame);
                    OnClick(select.gameObject, "Back", select.BackToTitle);
                    break;
                case "Main":
                    Child(root, "Cities", true).AddComponent<CitiesController>();
                    Child(root, "palDomination", true).AddComponent<DominationController>();
                    Child(root, "palResult", true).AddComponent<ResultController>();
                    Child(root, "imgHelp/Text", true).AddComponent<Text>();
                    root.AddComponent<Main>();
                    break;
                case "Battle":
                    // The result panels stay hidden until the battle shows them.
                    Child(root, "BattleRoot/Battle/BattleResult", false);
                    Child(root, "BattleRoot/Battle/BattleEventResult", false);
                    root.AddComponent<BattleController>();
                    break;
                case "End":
                    root.AddComponent<End>();
                    break;
                case "Fight":
                    root.AddComponent<FightController>();
                    break;
                case "Duel":
                    root.AddComponent<DuelController>();
                    break;
                default:
                    throw new ArgumentException("no scene " + name);
            }
            root.SetActive(true);
            return root;
        }

        /// <summary>Gives a prefab's controller the children and button handlers its prefab held
        /// (list templates, the general panel's skill buttons, the generals list's sort headers, the
        /// save list's back button).</summary>
        public static void Wire(Component component)
        {
            if (component is AllTasks) Child(component.gameObject, "ListView/Viewport/Content/Template", false);
            if (component is KingMakeController) Child(component.gameObject, "FaceList/Viewport/Content/Template", false);
            if (component is GeneralPanel)
            {
                for (int i = 0; i < SKILL_BUTTONS; i++) Child(component.gameObject, "Skill/Skill" + i, true);
            }
            var generals = component as AllGenerals;
            if (generals != null)
            {
                foreach (var key in SORT_KEYS) OnClick(generals.gameObject, "Sort/" + key, () => generals.Sort(key));
            }
            var save = component as SaveSelectController;
            if (save != null) OnClick(save.gameObject, "btnBack", save.Hide);
            var kingdom = component as KingdomController;
            if (kingdom != null) kingdom.GetComponent<Button>().onClick.AddListener(kingdom.SelectKingdom);
            var setting = component as SettingController;
            if (setting == null) return;
            OnClick(setting.gameObject, "Close", setting.Close);
            OnClick(setting.gameObject, "Restart", setting.Restart);
            OnClick(setting.gameObject, "Load", setting.LoadGame);
            OnClick(setting.gameObject, "BattleSave", setting.SaveBattle);
            // The betrayal levels, from none (0) to the highest (3), form one toggle group.
            var betray = setting.transform.Find("Options/BetrayLevel").GetComponent<ToggleGroup>();
            for (int i = 0; i < BETRAY_LEVELS; i++) Child(betray.gameObject, "Level" + i, true).GetComponent<Toggle>().group = betray;
        }

        private static GameObject Child(GameObject parent, string name, bool active)
        {
            var child = parent.transform.Find(name).gameObject;
            child.SetActive(active);
            return child;
        }

        private static void OnClick(GameObject parent, string path, UnityEngine.Events.UnityAction action)
        {
            parent.transform.Find(path).GetComponent<Button>().onClick.AddListener(action);
        }
    }
}
