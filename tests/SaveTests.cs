/*
 * Save and load through the save list (from Main's order and from Title and Main's settings),
 * settings kept across starts, and the end of a game.
 */
using System.Linq;
using Game;
using Game.Data;
using Player;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    public class SaveTests
    {
        /// <summary>Clicks on messages until the player's turn asks for a city.</summary>
        private static void ToMyTurn()
        {
            for (int i = 0; i < 80 && !Play.Run("show").Contains("请选择您管辖的城市"); i++)
            {
                Runtime.PressMouse(0);
                Play.Run("wait 10");
            }
        }

        /// <summary>The state a save must keep: the play, its tasks, kingdoms, cities and generals.</summary>
        private static string State()
        {
            var play = GameData.GetGamePlay();
            Assert.Same(GameData.GetKingdomById(play.PlayerKingdom.Id), play.PlayerKingdom);
            Assert.Same(GameData.GetKingdomById(1), play.Kingdoms[0]);
            return string.Join("|", play.Year, play.Month, play.CommandCount, play.PlayerKingdom.Name,
                string.Join(",", play.Tasks.Select(t => t.Name + t.StartTime.Year + t.RelatedCityId)),
                string.Join(",", GameData.GetAllKingdoms().Select(k => k.Name + k.Status + k.GetCities().Length)),
                string.Join(",", GameData.GetAllCities().Select(c => c.Name + c.KingdomId + c.Gold + c.Food + c.LeaderId)),
                string.Join(",", GameData.GetAllGenerals().Select(g => g.Name + g.CityId + g.Status + g.Loyal + g.Army + g.Skills.Length)));
        }

        private static string SaveInSlot(int slot)
        {
            var city = GameData.GetGamePlay().PlayerKingdom.GetCities()[0];
            Play.Run("click Canvas/Cities/City" + city.Id, "click Canvas/palDomination/Orders/Order6",
                "click Canvas/palDomination/Orders/Order62", "click Canvas/palSave(Clone)/save" + slot);
            return State();
        }

        [Fact]
        public void TwoSlotsLoadFromTitleAndFromMainSettingsWithTheirOwnState()
        {
            Play.NewGame(3, 1);
            var data = Runtime.DataPath;
            ToMyTurn();
            var play = GameData.GetGamePlay();
            play.Tasks.Add(new GameTask("寻找", TaskType.RescueGeneral, play.CurrentYearMonth) { RelatedCityId = 7 });
            var first = SaveInSlot(0);
            play.PlayerKingdom.GetCities()[0].Gold += 500;
            play.Tasks.Clear();
            var second = SaveInSlot(1);
            Assert.NotEqual(first, second);

            Program.Start(true, data);
            Play.Run("click Canvas/palBack/Functions/LoadGame");
            Assert.Contains("not interactable", Play.Run("click Canvas/palSave(Clone)/save2"));
            Play.Run("click Canvas/palSave(Clone)/save0", "wait 30");
            Assert.Equal("Main", Scenes.Last);
            Assert.Equal(first, State());

            Play.Run("click Canvas/Setting", "click Canvas/Setting(Clone)/Load", "click Canvas/palSave(Clone)/save1", "wait 30");
            Assert.Equal(second, State());
            Assert.Contains("请选择您管辖的城市", Play.Run("show"));
        }

        [Fact]
        public void Explore()
        {
            Play.NewGame(3, 1);
            ToMyTurn();
            var play = GameData.GetGamePlay();
            Game.Logic.KingdomLogic.ExtinctBy(GameData.GetKingdomById(1), play.PlayerKingdom);
            Game.Logic.KingdomLogic.ExtinctBy(GameData.GetKingdomById(3), play.PlayerKingdom);
            play.CommandCount = 0;
            var city = play.PlayerKingdom.GetCities()[0];
            Play.Run("click Canvas/Cities/City" + city.Id, "click Canvas/palDomination/Orders/Order3", "click Canvas/palDomination/Orders/Order37");
            System.Console.WriteLine(Play.Run("show"));
            Play.Run("click Canvas/palResult/btnOK", "wait 30");
            System.Console.WriteLine(Play.Run("show"));
            for (int i = 0; i < 5; i++) { Runtime.PressMouse(0); Play.Run("wait 20"); System.Console.WriteLine(Play.Run("show")); }
        }
    }
}
