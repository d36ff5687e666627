/*
 * The new-game job through Title, Select and GameData, and the rules of the data rows.
 */
using System;
using System.Linq;
using Game;
using Game.Data;
using Game.Logic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Checks the new-game path and the parsing of data rows. The scenario tests drive the UI with
    /// Play.NewGame and then read the result back through the static GameData, while the parsing
    /// tests build GameOrder and GameScenario straight from string arrays or load the shipped
    /// orders with InitGameData.
    /// </summary>
    public class GameDataTests
    {
        [Fact]
        public void NewGameStartsTheChosenScenarioWithTheChosenKingdom()
        {
            // The difficulty string becomes part of the toggle path in Play.NewGame, so it must
            // match a toggle name such as Marshal.
            Play.NewGame(3, 1, "Marshal");
            var play = GameData.GetGamePlay();
            Assert.Equal("三国鼎立", play.ScenarioName);
            Assert.Equal(Difficulty.Marshal, play.Difficulty);
            Assert.Equal("蜀", play.PlayerKingdom.Name);
            Assert.Equal("刘备", play.PlayerKingdom.GetKing().Name);
            Assert.Contains(play.PlayerKingdom.GetCities(), c => c.Name == "成都");
            // The year is read from the shown header rather than from the play object, so this
            // checks that Main rendered the scenario's start year.
            Assert.Contains("Canvas/imgHeader/txtYear \"221\"", Play.Run("show"));
        }

        [Fact]
        public void NoKingdomChosenFoundsARandomRulersKingdomInOneFreeCity()
        {
            Play.NewGame(3, 3);
            var kingdom = GameData.GetGamePlay().PlayerKingdom;
            Assert.Equal(4, kingdom.Id);
            var city = Assert.Single(kingdom.GetCities());
            Assert.Equal(3, city.GetGenerals().Length);
            Assert.Equal(kingdom.GetKing().Id, city.LeaderId);
        }

        [Fact]
        public void IdListsSplitOnTheirSeparators()
        {
            // Both '|' and ';' separate ids, so "1|5;12" gives {1, 5, 12} in order, and an empty
            // string gives an empty array.
            Assert.Equal(new short[] { 1, 5, 12 }, GameData.GetIdsByData("1|5;12"));
            Assert.Empty(GameData.GetIdsByData(""));
        }

        [Fact]
        public void OrderSortPropertyWithCaretSortsAscending()
        {
            // The sixth field names the sort property: a leading '^' is stripped and marks it
            // ascending, while a bare name sorts descending; the fifth field's "30|51" becomes the
            // steps {30, 51}.
            var ascending = new GameOrder(new[] { "32", "3", "赏金", "1", "30|51", "^Loyal" });
            var descending = new GameOrder(new[] { "31", "3", "任命", "1", "30", "Loyal" });
            Assert.Equal("Loyal", ascending.MajorProperty);
            Assert.False(ascending.MajorPropertyDesc);
            Assert.Equal("Loyal", descending.MajorProperty);
            Assert.True(descending.MajorPropertyDesc);
            Assert.Equal(new short[] { 30, 51 }, ascending.CommandSteps);
        }

        [Fact]
        public void AShortRowThrows()
        {
            // Three fields are too few for a scenario row, and the constructor lets the index
            // error escape.
            Assert.Throws<IndexOutOfRangeException>(() => new GameScenario(new[] { "1", "名", "全名" }));
        }

        [Fact]
        public void ShippedOrdersParseWithTheirQuotedFields()
        {
            // The shipped reward row must parse to the same ascending Loyal sort as the hand-built
            // row, and order 1 must have no steps.
            GameData.InitGameData(false);
            var reward = GameData.GetAllOrders().Single(o => o.Id == GameOrder.COMMAND_REWARDMONEY);
            Assert.Equal("赏金", reward.Name);
            Assert.Equal("Loyal", reward.MajorProperty);
            Assert.False(reward.MajorPropertyDesc);
            Assert.Empty(GameData.GetAllOrders().Single(o => o.Id == 1).CommandSteps);
        }
    }
}
