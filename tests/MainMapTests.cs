/*
 * The map scene (Main): a new game of scenario 3 as 蜀, the month's messages, a city's order
 * menu, a command carried out step by step, a command refused, and the turn passing to the AI.
 */
using Game;
using Game.Data;
using Xunit;

namespace Tests
{
    public class MainMapTests
    {
        /// <summary>New game, then a click ends the year message and the month events play.</summary>
        private static GamePlay StartMyTurn()
        {
            Play.NewGame(3, 1);
            Play.Run("key Mouse0", "wait 100");
            return GameData.GetGamePlay();
        }

        [Fact]
        public void FarmingInChengduRaisesItsFarmAndSpendsACommand()
        {
            var play = StartMyTurn();
            var city = GameData.GetCityById(11);
            int farm = city.Farm, gold = city.Gold, commands = play.CommandCount;
            Play.Run("click Canvas/Cities/City11", "click Canvas/palDomination/Orders/Order1",
                "click Canvas/palDomination/Orders/Order11", "click Canvas/imgGeneralSelect/List/General0",
                "click Canvas/imgGeneralSelect/Confirm", "click Canvas/palResult/btnOK", "wait 30");
            Assert.Contains("成都的开垦提高了", Play.Run("show"));
            Play.Run("key Mouse0");
            Assert.True(city.Farm > farm);
            Assert.True(city.Gold < gold);
            Assert.Equal(commands - 1, play.CommandCount);
        }

        [Fact]
        public void ACommandWithNoGeneralChosenIsRefused()
        {
            var play = StartMyTurn();
            var commands = play.CommandCount;
            Play.Run("click Canvas/Cities/City11", "click Canvas/palDomination/Orders/Order4",
                "click Canvas/palDomination/Orders/Order41", "click Canvas/imgGeneralSelect/Cancel");
            Assert.Contains("没有选择任何武将", Play.Run("show"));
            Assert.Equal(commands, play.CommandCount);
        }

        [Fact]
        public void SpendingTheLastCommandLetsTheOtherKingdomsMoveAndTheMonthAdvance()
        {
            var play = StartMyTurn();
            Assert.Equal(1, play.Month);
            for (int i = 0; i < 5 && play.Month == 1; i++)
            {
                Play.Run("click Canvas/Cities/City11", "click Canvas/palDomination/Orders/Order2",
                    "click Canvas/palDomination/Orders/Order23", "click Canvas/palResult/btnOK", "wait 30", "key Mouse0");
                Assert.True(play.CommandCount >= 0);
            }
            Play.Run("wait 100");
            Assert.Equal(2, play.Month);
            Assert.Equal(play.PlayerKingdom, play.CurrentKingdom);
            Assert.Contains("txtMonth \"2\"", Play.Run("show"));
        }
    }
}
