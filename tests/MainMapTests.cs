/*
 * The map scene (Main): orders carried out or refused, the turn passing to the AI, a made ruler,
 * a task from an event, a general's panel and a skill's tip, the generals list sorted, equipment
 * exchange, a second purchase, an AI turn of scenario 1, an AI kingdom's pools and development,
 * AI alliances through the month's events; then the rules under them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Game;
using Game.AI;
using Game.Data;
using Game.Logic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Exercises the map scene by driving the UI with Play.Run click, key and wait lines, then
    /// checking both the printed scene text and the live objects that GameData returns. Many tests
    /// begin on the player's first turn of scenario 3 through StartMyTurn, which waits in a bounded
    /// loop for the city prompt; StartAsCustomRuler goes through KingMake instead. The AI tests
    /// call AIMethod steps directly (the non-public ones by reflection through RunAI) after editing
    /// city and kingdom fields to set up the case. Game state is held statically, so each test
    /// starts a new game first.
    /// </summary>
    public class MainMapTests
    {
        /// <summary>New game, then a click ends the year message and the month events play.</summary>
        private static GamePlay StartMyTurn()
        {
            // Button 1 of scenario 3 gives the kingdom that owns city 11, the city the order tests
            // below click.
            Play.NewGame(3, 1);
            Play.Run("key Mouse0");
            WaitForMyTurn();
            return GameData.GetGamePlay();
        }

        /// <summary>Lets the events play (each shows for its own wait) until the player is asked for a city.</summary>
        private static void WaitForMyTurn()
        {
            // At most 30 waits of 20, so a turn that never comes ends the loop instead of hanging,
            // and the caller's checks then fail.
            for (int i = 0; i < 30 && !Play.Run("show").Contains("请选择您管辖的城市"); i++) Play.Run("wait 20");
        }

        /// <summary>Scenario 3 with a ruler made in KingMake (before runs ahead of Start).</summary>
        private static GamePlay StartAsCustomRuler(string name, System.Action before = null)
        {
            Play.Start();
            // Button 3 leaves no kingdom chosen, which is the case where CustomKing makes a ruler
            // who founds a new kingdom.
            Play.Run("click Canvas/palBack/Functions/NewGame", "click Canvas/palScenario/scenario3", "wait 20",
                "click Canvas/palSelect/Kingdoms/Viewport/Content/btnKingdomSelect(Clone)[3]",
                "click Canvas/palSelect/CustomKing", "set Canvas/KingMake/Name/Input " + name, "wait 1",
                "click Canvas/KingMake/Confirm");
            // The made name must be back on Select before Start is pressed.
            Assert.Contains("txtKingName \"" + name + "\"", Play.Run("show"));
            // The hook runs while Select is still shown, so its changes are in place when Start
            // builds the game.
            before?.Invoke();
            Play.Run("click Canvas/palSelect/Start", "wait 30");
            return GameData.GetGamePlay();
        }

        [Fact]
        public void AMadeRulerFoundsAKingdomInTheFreeCity()
        {
            var king = StartAsCustomRuler("张飞龙").PlayerKingdom.GetKing();
            Assert.True(king.IsCustom);
            Assert.Equal("张飞龙", king.Name);
            // The free city may be either of the two listed, so both are accepted.
            Assert.Contains(Assert.Single(king.GetKingdom().GetCities()).Name, new[] { "天水", "北平" });
        }

        [Fact]
        public void ATrialEventStartsATaskThatTheTaskListShows()
        {
            // The game's (internal) debug switch drops the trial's roll.
            var debug = typeof(GameData).Assembly.GetType("Game.GameInstance").GetField("DebugMode");
            // DebugMode is a static field, so the finally block resets it for later tests in the
            // same process.
            debug.SetValue(null, true);
            try
            {
                // The made general is set to level 4 before Start; with that, a task with the
                // GainSkill4 reward is expected.
                var play = StartAsCustomRuler("王守仁", () => CustomGeneralLogic.CustomizedGeneral.Level = 4);
                Assert.Contains(play.Tasks, t => t.Reward == TaskReward.GainSkill4);
                // Two clicks with waits pass the messages before the task list button is clicked.
                Play.Run("key Mouse0", "wait 30", "key Mouse0", "wait 30", "click Canvas/AllTasks", "wait 10");
                // The task title is matched with the per-character color tags the list prints.
                Assert.Contains("Template(Clone)/Name/Text \"<color=lime>将</color><color=lime>军</color>的试炼!", Play.Run("show"));
            }
            finally
            {
                debug.SetValue(null, false);
            }
        }

        [Fact]
        public void TheGeneralsListOpensAGeneralsPanel()
        {
            StartMyTurn();
            Play.Run("click Canvas/AllGenerals", "wait 10", "click Canvas/AllGenerals(Clone)/List/General(Clone)[1]", "wait 10");
            // Row [1] of the list, in its default order, is expected to be this general.
            Assert.Contains("GeneralPanel(Clone)/Name \"赵云\"", Play.Run("show"));
        }

        [Fact]
        public void APressOnASkillShowsItsTipUntilTheMouseIsReleased()
        {
            StartMyTurn();
            Play.Run("click Canvas/AllGenerals", "wait 10", "click Canvas/AllGenerals(Clone)/List/General(Clone)[1]", "wait 10");
            // The click presses the skill and its tip appears; the later Mouse0 key release must
            // remove the tip.
            Assert.Contains("Canvas/Comments(Clone)/Text", Play.Run("click Canvas/GeneralPanel(Clone)/Skill/Skill0", "wait 5", "show"));
            Assert.DoesNotContain("Canvas/Comments(Clone)", Play.Run("key Mouse0", "wait 5", "show"));
        }

        [Fact]
        public void ASortHeaderOrdersTheGeneralsListAndASecondClickFlipsIt()
        {
            StartMyTurn();
            // Pulls the Intelligence numbers out of the color-tagged rows, in the order the list
            // shows them.
            int[] Intelligence(string shown) => Regex.Matches(shown, @"General\(Clone\)/Intelligence ""<color=\w+>(\d+)<")
                .Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            // Advanced generals are dropped here as the list is expected to leave them out.
            var all = GameData.GetAllGenerals().Where(g => !g.IsAdvanced).Select(g => g.Intelligence).ToArray();
            Play.Run("click Canvas/AllGenerals", "wait 10");
            var down = Intelligence(Play.Run("click Canvas/AllGenerals(Clone)/Sort/Intelligence", "show"));
            // Only 12 rows are compared, the number the list prints; e.g. with values {90, 70, 85,
            // ...} the first click must show 90, 85, 70 first.
            Assert.Equal(all.OrderByDescending(i => i).Take(12), down);
            // The same header clicked again must give ascending order.
            var up = Intelligence(Play.Run("click Canvas/AllGenerals(Clone)/Sort/Intelligence", "show"));
            Assert.Equal(all.OrderBy(i => i).Take(12), up);
        }

        [Fact]
        public void AnAITurnOfScenario1GoesPastACityWithNoEnemyNeighbour()
        {
            // The test passes as long as Kingdom_Domination returns without throwing in the setup
            // described below.
            Play.NewGame(1, 4);
            // 董卓's 长安 borders only his 洛阳 and free cities. With no ambition he rates the threat
            // to 天水 (长安 itself) low enough to plan an attack on a free city, and 洛阳 can spare
            // nobody against 许昌, so his generals are sought in 长安 too.
            var dong = GameData.GetKingdomById(1);
            Assert.Null(GameData.GetCityById(2).TopEnemyCity);
            dong.Ambitious = 0;
            AIMethod.Kingdom_Domination(dong, GameData.GetGamePlay());
        }

        /// <summary>Runs one of AIMethod's (internal) steps on the kingdom.</summary>
        private static void RunAI(string step, params object[] args)
        {
            // The step is looked up by name among non-public static methods; Invoke wraps an
            // exception from the step in TargetInvocationException, which still fails the test.
            typeof(AIMethod).GetMethod(step, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void AnAIKingdomWithNoThreatenedCityKeepsItsTroopsGoldAndFood()
        {
            Play.NewGame(1, 4);
            // 孙坚's 建业 and 会稽 border no other kingdom.
            var sun = GameData.GetKingdomById(4);
            // A score of 0 confirms the no-threat setup before the steps run.
            Assert.Equal(0, sun.EnemyForceScore);
            // Troops count city reserves (Redif) and every general's army together, so soldiers
            // moved between them leave the total unchanged.
            System.Func<int> troops = () => sun.GetCities().Sum(c => c.Redif + c.GetGenerals().Sum(g => g.Army));
            int army = troops(), gold = sun.GetCities().Sum(c => c.Gold), food = sun.GetCities().Sum(c => c.Food);
            // Each step is checked against its own total right after it runs.
            RunAI("Kingdom_AdjustArmy", sun);
            Assert.Equal(army, troops());
            RunAI("Kingdom_BalanceCityResource", sun);
            Assert.Equal(gold, sun.GetCities().Sum(c => c.Gold));
            Assert.Equal(food, sun.GetCities().Sum(c => c.Food));
        }

        [Fact]
        public void AnAIKingdomDevelopsAFarmAbove800()
        {
            Play.NewGame(1, 4);
            var play = GameData.GetGamePlay();
            var city = GameData.GetCityById(11);
            // With commerce at MAX_COMMERCE and enough gold and commands, the check is only that
            // farm rises past 900.
            city.Farm = 900;
            city.Commerce = CityLogic.MAX_COMMERCE;
            city.Gold = 5000;
            play.CommandCount = 3;
            RunAI("City_DevelopCity", city.GetKingdom(), play);
            // The message carries the final farm value when the check fails.
            Assert.True(city.Farm > 900, "farm " + city.Farm);
        }

        [Fact]
        public void AlliancesMadeByAIKingdomsOutlastTheMonthsEventsWhileNoKingdomIsTargeted()
        {
            Play.NewGame(3, 1);
            var play = GameData.GetGamePlay();
            Kingdom wei = GameData.GetKingdomById(1), wu = GameData.GetKingdomById(3);
            // The alliance is made directly, not through an AI turn.
            KingdomLogic.MakeAlliances(new[] { wei, wu });
            // The test's condition is that no kingdom is targeted, which shows as 0; the events
            // then run with an empty list.
            Assert.Equal(0, play.TargetKingdomId);
            SpecialEventLogic.HandleSpecialEvents(play, new List<GameEvent>());
            // The same pair must still be allied after the month's events.
            Assert.True(KingdomLogic.IsAlliance(wei, wu, 1));
        }

        [Fact]
        public void ExchangingArmorSwapsItBetweenTwoGenerals()
        {
            StartMyTurn();
            // These two generals are the ones the two General0 picks below are expected to select.
            General zhang = GameData.GetGeneralById(7), zhao = GameData.GetGeneralById(8);
            int armor1 = zhang.ArmorId, armor2 = zhao.ArmorId;
            // Order 36 takes two generals, so pick-and-confirm happens twice before the armor
            // Exchange and Confirm.
            Play.Run("click Canvas/Cities/City11", "click Canvas/palDomination/Orders/Order3", "click Canvas/palDomination/Orders/Order36",
                "click Canvas/imgGeneralSelect/List/General0", "click Canvas/imgGeneralSelect/Confirm",
                "click Canvas/imgGeneralSelect/List/General0", "click Canvas/imgGeneralSelect/Confirm", "wait 10",
                "click Canvas/palDomination/EquipmentExchange/Armor/Exchange", "wait 10",
                "click Canvas/palDomination/EquipmentExchange/Confirm", "wait 10", "click Canvas/palResult/btnOK", "wait 30");
            // The armors must differ, or a swap that did nothing would also pass the checks below.
            Assert.NotEqual(armor1, armor2);
            Assert.Equal(armor2, zhang.ArmorId);
            Assert.Equal(armor1, zhao.ArmorId);
        }

        [Fact]
        public void AfterAPurchaseTheNextPurchasePickerStaysOpen()
        {
            StartMyTurn();
            // A purchase order with one general picked; the list is run twice to buy twice.
            string[] buySword = { "click Canvas/Cities/City11", "click Canvas/palDomination/Orders/Order5", "click Canvas/palDomination/Orders/Order54",
                "click Canvas/imgGeneralSelect/List/General0", "click Canvas/imgGeneralSelect/Confirm", "wait 30" };
            Play.Run(buySword);
            // Buys equipment 1, then the waits and click get past the result back to the city
            // prompt.
            Play.Run("click Canvas/palDomination/EquipmentSelect/List/Equipment1", "click Canvas/palResult/btnOK", "wait 100", "key Mouse0", "wait 30");
            Play.Run(buySword);
            // The picker's general line, now showing the first purchase's weapon, shows the picker
            // open again after the second order.
            Assert.Contains("EquipmentSelect/General \"张飞 武器:钢刀", Play.Run("wait 60", "show"));
        }

        [Fact]
        public void StudyIsRefusedWhenTheCityCannotPayTheFee()
        {
            var play = StartMyTurn();
            // One gold is below the study fee, so the order is refused.
            GameData.GetCityById(11).Gold = 1;
            Play.Run("click Canvas/Cities/City11", "click Canvas/palDomination/Orders/Order3", "click Canvas/palDomination/Orders/Order34",
                "click Canvas/imgGeneralSelect/List/General0", "click Canvas/imgGeneralSelect/Confirm");
            Assert.Contains("该城市无法支付学习费用", Play.Run("show"));
            // The refusal must leave all 3 of the turn's commands unspent.
            Assert.Equal(3, play.CommandCount);
        }

        [Fact]
        public void FarmingInChengduRaisesItsFarmAndSpendsACommand()
        {
            var play = StartMyTurn();
            var city = GameData.GetCityById(11);
            // Snapshots taken before the order, each compared with its own later value.
            int farm = city.Farm, gold = city.Gold, commands = play.CommandCount;
            Play.Run("click Canvas/Cities/City11", "click Canvas/palDomination/Orders/Order1",
                "click Canvas/palDomination/Orders/Order11", "click Canvas/imgGeneralSelect/List/General0",
                "click Canvas/imgGeneralSelect/Confirm", "click Canvas/palResult/btnOK", "wait 30");
            Assert.Contains("成都的开垦提高了", Play.Run("show"));
            // The click closes the result message before the values are read.
            Play.Run("key Mouse0");
            Assert.True(city.Farm > farm);
            Assert.True(city.Gold < gold);
            Assert.Equal(commands - 1, play.CommandCount);
        }

        [Fact]
        public void ACommandWithNoGeneralChosenIsRefused()
        {
            var play = StartMyTurn();
            // Cancel in the general select must refuse the order without spending a command.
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
            // Order 23 is repeated until the month changes, at most 5 times, and the command count
            // must never go below zero.
            for (int i = 0; i < 5 && play.Month == 1; i++)
            {
                Play.Run("click Canvas/Cities/City11", "click Canvas/palDomination/Orders/Order2",
                    "click Canvas/palDomination/Orders/Order23", "click Canvas/palResult/btnOK", "wait 30", "key Mouse0");
                Assert.True(play.CommandCount >= 0);
            }
            // After the last command the other kingdoms move; the city prompt returning marks the
            // player's next turn.
            WaitForMyTurn();
            Assert.Equal(2, play.Month);
            // The player's kingdom must be current again once the other turns end.
            Assert.Equal(play.PlayerKingdom, play.CurrentKingdom);
            Assert.Contains("txtMonth \"2\"", Play.Run("show"));
        }

        [Fact]
        public void InitRefusesAnOrderTheCityCannotPayForOrUse()
        {
            Play.NewGame(3, 1);
            var city = GameData.GetCityById(11);
            // Sets the city's gold, builds a Command for the order and returns the message of the
            // GameException that Init must throw.
            string Refusal(short id, int gold)
            {
                city.Gold = gold;
                var order = GameData.GetAllOrders().First(o => o.Id == id);
                return Assert.Throws<GameException>(() => new Command(city, order).Init()).Message;
            }
            Assert.Contains("金钱不足", Refusal(GameOrder.COMMAND_FARM, 25));
            // The cure fee is 50: with 49 gold the fee check fails, with 50 it passes and the next
            // check, for a wounded general, fails instead.
            Assert.Contains("没有足够的费用", Refusal(GameOrder.COMMAND_CURE, 49));
            Assert.Contains("没有受伤", Refusal(GameOrder.COMMAND_CURE, 50));
        }

        [Fact]
        public void GoldComesInMonthsOneAndSevenAndMonthsCarryIntoTheYear()
        {
            Play.NewGame(3, 1);
            var play = GameData.GetGamePlay();
            // Months 6 and 7 are run through GetMonthEvents, and only month 7 may yield GainGold.
            foreach (var month in new[] { 6, 7 })
            {
                play.Month = month;
                var events = new List<GameEvent>();
                GameEventLogic.GetMonthEvents(play, events);
                Assert.Equal(month == 7, events.Any(e => e.Type == GameEventType.GainGold));
            }
            // Three months from 221/11 pass through December: 221/12, 222/1, 222/2.
            Assert.Equal(new YearMonth(222, 2), new YearMonth(221, 11) + 3);
        }
    }
}
