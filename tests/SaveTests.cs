/*
 * Save and load through the save list (from Main's order and from Title and Main's settings),
 * settings kept across starts, and the end of a game.
 */
using System.Linq;
using Game;
using Game.Data;
using Game.Logic;
using Player;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Checks that saves survive a restart and that the game's endings lead to the right scene.
    /// State joins the play, its tasks and every kingdom, city and general into one string, so a
    /// save and a later load compare as plain strings; SaveInSlot opens the save order from the
    /// player's first city and returns State at that moment. Loads go through Program.Start on
    /// Runtime.DataPath, which restarts at Title on the same folder, and Scenes.Last shows which
    /// scene is current.
    /// </summary>
    public class SaveTests
    {
        /// <summary>Clicks on messages until the player's turn (魏, first in turn order) asks for a city.</summary>
        private static void ToMyTurn()
        {
            // At most 80 clicks, each followed by a wait of 10, so the loop cannot run forever.
            for (int i = 0; i < 80 && !Play.Run("show").Contains("请选择您管辖的城市"); i++)
            {
                Play.Run("key Mouse0", "wait 10");
            }
        }

        /// <summary>The state a save must keep: the play, its tasks, kingdoms, cities and generals.</summary>
        private static string State()
        {
            var play = GameData.GetGamePlay();
            // Assert.Same requires the play to hold the very kingdom objects GameData returns, so
            // edits through either reach the other after a load.
            Assert.Same(GameData.GetKingdomById(play.PlayerKingdom.Id), play.PlayerKingdom);
            Assert.Same(GameData.GetKingdomById(1), play.Kingdoms[0]);
            // Fields are joined with '|' and ','; a change in any of them changes the string.
            return string.Join("|", play.Year, play.Month, play.CommandCount, play.PlayerKingdom.Name,
                string.Join(",", play.Tasks.Select(t => t.Name + t.StartTime.Year + t.RelatedCityId)),
                string.Join(",", GameData.GetAllKingdoms().Select(k => k.Name + k.Status + k.GetCities().Length)),
                string.Join(",", GameData.GetAllCities().Select(c => c.Name + c.KingdomId + c.Gold + c.Food + c.LeaderId)),
                string.Join(",", GameData.GetAllGenerals().Select(g => g.Name + g.CityId + g.Status + g.Loyal + g.Army + g.Skills.Length)));
        }

        private static string SaveInSlot(int slot)
        {
            // Order 62 opens the save list, and the slot button saves there.
            Play.Run("click Canvas/Cities/City" + GameData.GetGamePlay().PlayerKingdom.GetCities()[0].Id, "click Canvas/palDomination/Orders/Order6",
                "click Canvas/palDomination/Orders/Order62", "click Canvas/palSave(Clone)/save" + slot);
            return State();
        }

        [Fact]
        public void TwoSlotsLoadFromTitleAndFromMainSettingsWithTheirOwnStateThenBackToTitle()
        {
            Play.NewGame(3, 0);
            ToMyTurn();
            var play = GameData.GetGamePlay();
            // A task tied to city 7 makes the save carry a task with its related city and start
            // year.
            play.Tasks.Add(new GameTask("寻找", TaskType.RescueGeneral, play.CurrentYearMonth) { RelatedCityId = 7 });
            var first = SaveInSlot(0);
            // Extra gold and no tasks make the second slot differ from the first, as asserted
            // next.
            play.PlayerKingdom.GetCities()[0].Gold += 500;
            play.Tasks.Clear();
            var second = SaveInSlot(1);
            Assert.NotEqual(first, second);

            // Restarting on the same data folder returns to Title, so this load comes from Title.
            Program.Start(true, Runtime.DataPath);
            Play.Run("click Canvas/palBack/Functions/LoadGame");
            // Slot 2 was never written, so its button is not interactable.
            Assert.Contains("not interactable", Play.Run("click Canvas/palSave(Clone)/save2"));
            Play.Run("click Canvas/palSave(Clone)/save0", "wait 30");
            Assert.Equal("Main", Scenes.Last);
            Assert.Equal(first, State());

            // The second load comes from Main's settings while a game is already loaded.
            Play.Run("click Canvas/Setting", "click Canvas/Setting(Clone)/Load", "click Canvas/palSave(Clone)/save1", "wait 30");
            Assert.Equal(second, State());
            // The load returns to the city prompt of the saved turn.
            Assert.Contains("请选择您管辖的城市", Play.Run("show"));
            // Restart asks for confirmation, and Yes leads back to Title.
            Play.Run("click Canvas/Setting", "click Canvas/Setting(Clone)/Restart", "click Canvas/ConfirmBox(Clone)/Yes", "wait 20");
            Assert.Equal("Title", Scenes.Last);
        }

        private static void ChangeSettings(string volumeButton)
        {
            Play.Run("click Canvas/palBack/Functions/Setting", "click Canvas/Setting(Clone)/Options/Music",
                "click Canvas/Setting(Clone)/Options/Volumn/Silder/" + volumeButton, "click Canvas/Setting(Clone)/Close");
        }

        [Fact]
        public void TwoSettingsAreKeptInTheDataFolderAcrossStarts()
        {
            var data = Play.Start();
            // Plus is pressed in the first folder and Minus in a second; reopening the first must
            // show Plus's result, 61, so each folder keeps its own settings.
            ChangeSettings("Plus");
            // Another folder takes them back: only the first folder's file holds them.
            Play.Start();
            ChangeSettings("Minus");
            Program.Start(true, data);
            var settings = Play.Run("click Canvas/palBack/Functions/Setting", "show");
            Assert.Contains("Options/Music [toggle] off", settings);
            Assert.Contains("Options/Volumn/Silder/Value \"61\"", settings);
        }

        [Fact]
        public void WhenOneKingdomIsLeftTheMonthEndsInTheEndSceneThenTitle()
        {
            Play.NewGame(3, 0);
            ToMyTurn();
            var play = GameData.GetGamePlay();
            // Kingdoms 2 and 3 fall to the player, leaving one kingdom; no commands are left for
            // the turn.
            KingdomLogic.ExtinctBy(GameData.GetKingdomById(2), play.PlayerKingdom);
            KingdomLogic.ExtinctBy(GameData.GetKingdomById(3), play.PlayerKingdom);
            play.CommandCount = 0;
            // 史册 takes no command book; once it is done the turn and the month end.
            Play.Run("click Canvas/Cities/City" + play.PlayerKingdom.GetCities()[0].Id,
                "click Canvas/palDomination/Orders/Order3", "click Canvas/palDomination/Orders/Order37",
                "click Canvas/palResult/btnOK", "wait 30");
            // Dismissing the result lets the month end, and with one kingdom left that leads to
            // End.
            Play.Run("key Mouse0", "wait 80");
            Assert.Equal("End", Scenes.Last);
            Assert.Contains("Canvas/txtTitle \"全国统一\"", Play.Run("show"));
            // Clicking the title text returns to Title.
            Play.Run("click Canvas/Title", "wait 10");
            Assert.Equal("Title", Scenes.Last);
        }

        /// <summary>Loads a game of 魏 in which the given kingdoms have fallen to 蜀.</summary>
        private static void LoadFallenGame(params short[] extinct)
        {
            Play.NewGame(3, 0);
            // Each listed kingdom falls to kingdom 2, then the game is saved straight to slot 0
            // and loaded from Title.
            foreach (var id in extinct) KingdomLogic.ExtinctBy(GameData.GetKingdomById(id), GameData.GetKingdomById(2));
            GameData.SaveGamePlay(0);
            Program.Start(true, Runtime.DataPath);
            Play.Run("click Canvas/palBack/Functions/LoadGame", "click Canvas/palSave(Clone)/save0", "wait 60");
        }

        [Fact]
        public void ThePlayersFallLeadsToTitleOrToTheEndOfTheLastKingdom()
        {
            // With only kingdom 1 fallen two kingdoms remain, so the player's fall leads to Title;
            // with 1 and 3 fallen kingdom 2 is the last, so End shows its game-over title.
            LoadFallenGame(1);
            Assert.Equal("Title", Scenes.Last);
            LoadFallenGame(1, 3);
            Assert.Equal("End", Scenes.Last);
            Assert.Contains("Canvas/txtTitle \"游戏结束\"", Play.Run("show"));
        }
    }
}
