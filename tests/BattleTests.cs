/*
 * The battle job from Main (出征 to a neighbour, deploy, move, the enemy's turn, saving and resuming
 * from Title, fleeing back to Main), a duel played out, and the rules the battle rests on: reachable cells and a
 * river's cost, the fight's outcome written back to the battle armies, stratagems on terrain, an ended rescue task.
 */
using System.Linq;
using System;
using Game;
using Game.Data;
using Game.Logic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test drives the game through Play.Run, a run of text commands (click a path, set a
    /// field, key, wait some frames, show the screen). It then checks the live Battle, read through
    /// reflection, and GameData.
    /// </summary>
    public class BattleTests
    {
        /// <summary>
        /// BATTLE prefixes the paths of the battle screen's objects, and TILES extends it to the
        /// grid cells, each named Tile_X_Y.
        /// </summary>
        private const string BATTLE = "Canvas/BattleRoot/Battle/";
        private const string TILES = BATTLE + "Map/Viewport/BattleField/Tiles/";

        /// <summary>New game as 魏, the month's messages clicked away, then 长安 attacks 汉中 with 夏侯惇.</summary>
        private static void AttackFromMain(int cityId = 7)
        {
            Play.NewGame(3, 0);
            // This loop is capped at 30 rounds of a Mouse0 press and 20 frames, so a prompt that
            // never comes cannot hang the test. It stops as soon as show lists the city prompt.
            for (int i = 0; i < 30 && !Play.Run("show").Contains("请选择您管辖的城市"); i++) Play.Run("key Mouse0", "wait 20");
            // City2 is chosen, then the two order buttons and the target city. General0 is picked
            // and confirmed twice, gold is set to 500 and food to 1500, the result is dismissed
            // and the deployment is confirmed. The waits give each screen frames to open.
            Play.Run("click Canvas/Cities/City2", "click Canvas/palDomination/Orders/Order2",
                "click Canvas/palDomination/Orders/Order21", "click Canvas/Cities/City" + cityId, "wait 10",
                "click Canvas/imgGeneralSelect/List/General0", "click Canvas/imgGeneralSelect/Confirm", "wait 5",
                "click Canvas/imgGeneralSelect/List/General0", "click Canvas/imgGeneralSelect/Confirm", "wait 5",
                "set Canvas/palDomination/Resources/Gold 500", "set Canvas/palDomination/Resources/Food 1500",
                "click Canvas/palDomination/Resources/Confirm", "wait 5", "click Canvas/palResult/btnOK", "wait 60",
                "click " + BATTLE + "BattleCommand/btnDeployment", "wait 50");
        }

        /// <summary>The battle in progress (BattleLogic is internal to the game).</summary>
        private static Battle Current
        {
            // BattleLogic is not public, so its static Current is found by name through reflection
            // and cast. If the type is not found, GetType gives null and the GetProperty call
            // throws a NullReferenceException.
            get { return (Battle)typeof(Battle).Assembly.GetType("Game.Logic.BattleLogic").GetProperty("Current").GetValue(null); }
        }

        /// <summary>The farthest cell the player's leader can reach, and its label once he stands there.</summary>
        private static string ReachableTile(out string label)
        {
            var leader = Current.PlayerCorps.Leader;
            // The cells come from FindPathForRange with NeverIgnoreArmy. Ordering them by Cost and
            // taking Last picks a cell of the highest cost, the farthest move. Last throws if no
            // cell is reachable.
            var spot = BattleFieldLogic.FindPathForRange(leader, true, BattleFieldLogic.FindPathOption.NeverIgnoreArmy).OrderBy(s => s.Cost).Last().SpotPoint;
            label = string.Format("夏侯惇 {0}兵 我军({1},{2})", leader.General.Army, spot.X, spot.Y);
            // For spot (4,9) this gives TILES + "Tile_4_9".
            return TILES + "Tile_" + spot.X + "_" + spot.Y;
        }

        private static string Locations(BattleCorps corps)
        {
            // Writes every army's cell as X,Y joined by ';', e.g. "3,4;5,4". The string differs as
            // soon as any army has moved.
            return string.Join(";", corps.AllArmies.Select(a => a.Location.X + "," + a.Location.Y));
        }

        [Fact]
        public void AnAttackFromMainOpensABattleWhereCorpsMoveAndTheEnemyActs()
        {
            AttackFromMain();
            Assert.Equal(BattleSide.Attack, Current.PlayerSide);
            Assert.Equal("汉中", Current.TargetCity.Name);

            string label;
            var tile = ReachableTile(out label);
            Play.Run("click " + BATTLE + "BattleCommand/btnMove");
            // After btnMove the reachable cells become buttons, so show lists the chosen tile's
            // path followed by [button].
            Assert.Contains(tile + " [button]", Play.Run("show"));
            // A cell out of the army's reach gets no button, so an order to it is refused.
            Assert.Equal("no active object " + TILES + "Tile_20_0\n", Play.Run("click " + TILES + "Tile_20_0"));

            // Once the move is confirmed and 50 frames have passed, the destination tile shows the
            // leader's label.
            Play.Run("click " + tile, "click " + BATTLE + "BattleCommand/btnConfirm", "wait 50");
            Assert.Contains(label, Play.Run("show"));

            var enemy = Locations(Current.AICorps);
            // btnWait plus a confirm ends the player's turn. The 100 frames let the AI corps move,
            // and the stage then returns to AttackTurn, the turn of the player's attacking side.
            Play.Run("click " + BATTLE + "BattleCommand/btnWait", "click " + BATTLE + "BattleCommand/btnConfirm", "wait 100");
            Assert.NotEqual(enemy, Locations(Current.AICorps));
            Assert.Equal(BattleStage.AttackTurn, Current.Stage);
        }

        [Fact]
        public void ABattleSavedMidwayResumesFromTitle()
        {
            AttackFromMain();
            string label;
            var tile = ReachableTile(out label);
            // The leader is moved first, so the saved battle differs from a fresh one. The
            // settings panel then saves it and the save is confirmed.
            Play.Run("click " + BATTLE + "BattleCommand/btnMove", "click " + tile,
                "click " + BATTLE + "BattleCommand/btnConfirm", "wait 50", "click " + BATTLE + "BattleCommand/Setting", "wait 5",
                "click Canvas/Setting(Clone)/BattleSave", "click Canvas/ConfirmBox(Clone)/Yes", "wait 30");
            Assert.True(GameData.HasBattleSave());
            // The load is started from palBack/BattleLoad. The leader's label on the moved-to tile
            // and Loaded show that the saved state came back rather than a new battle.
            Play.Run("click Canvas/palBack/BattleLoad", "click Canvas/ConfirmBox(Clone)/Yes", "wait 40");
            Assert.Contains(label, Play.Run("show"));
            Assert.True(Current.Loaded);
        }

        [Fact]
        public void ReachableCellsAreFreeAndWithinTheActionPoints()
        {
            AttackFromMain();
            var army = Current.PlayerCorps.Leader;
            var spots = BattleFieldLogic.FindPathForRange(army, true, BattleFieldLogic.FindPathOption.NeverIgnoreArmy);
            Assert.NotEmpty(spots);
            // No reachable cell holds an army, except the cost-0 cell, the army's own.
            Assert.All(spots, s => Assert.True(BattleFieldLogic.GetArmyByPoint(s.SpotPoint) == null || s.Cost == 0));
            // Every cell lies within ActionPoint steps in Manhattan distance. For example, an army
            // at (3,4) with 5 points reaches no further than (8,4).
            Assert.All(spots, s => Assert.True(System.Math.Abs(s.SpotPoint.X - army.Location.X) + System.Math.Abs(s.SpotPoint.Y - army.Location.Y) <= army.ActionPoint));
            // Skill 57 takes one point off a river cell.
            int before = 5, after = 5;
            // The same starting 5 goes through the adjustment by ref once before AddSkill and once
            // after, so the skill is the only difference between the two results.
            SkillLogic.ApplyBattleMoveActionPoint(army, TerrainType.River, ref before);
            army.General.Data.AddSkill(57);
            SkillLogic.ApplyBattleMoveActionPoint(army, TerrainType.River, ref after);
            Assert.Equal(before - 1, after);
        }

        [Fact]
        public void ARescueTaskThatHasEndedIsLeftAloneOnLaterTurns()
        {
            AttackFromMain();
            var play = GameData.GetGamePlay();
            var rescued = Current.AICorps.Leader;
            // The task is built already in Success and bound to the battle. Its general is then
            // set to flee and the stage to AttackTurn, so the per-turn check meets an ended task
            // whose general is gone.
            var task = new GameTask("救援", TaskType.RescueGeneral, play.CurrentYearMonth) { RelatedGeneralId = rescued.General.Data.Id, FailComment = "失败", Status = TaskStatus.Success };
            play.Tasks.Add(task);
            Current.BindTask(task);
            rescued.Status = BattleArmyStatus.Flee;
            Current.Stage = BattleStage.AttackTurn;
            var turns = 0;
            // ProcessTaskEachTurn is found by name on the type BattleInstance and invoked as a
            // static method with a callback. The callback running once and the status staying
            // Success show that the turn went on and the task was left alone.
            typeof(Battle).Assembly.GetType("BattleInstance").GetMethod("ProcessTaskEachTurn").Invoke(null, new object[] { (Action)(() => turns++) });
            Play.Run("wait 50");
            Assert.Equal(1, turns);
            Assert.Equal(TaskStatus.Success, task.Status);
        }

        [Fact]
        public void AFightEndsWhenALeaderFallsAndItsOutcomeGoesBackToTheBattleArmies()
        {
            AttackFromMain();
            var mine = Current.PlayerCorps.Leader;
            var theirs = Current.AICorps.Leader;
            // General.Army holds at most 1000 soldiers.
            mine.General.Army = 800;
            theirs.General.Army = 900;
            var fight = new Fight(mine, theirs);
            // Every soldier of the battle army takes the field.
            Assert.All(fight.Armies, a => Assert.Equal(a.General.Army, FightArmyLogic.GetArmyAmount(a, true)));
            // Both sides fight in the Snake formation. NextTurn repeats while Status is Fight, so
            // the loop ends only when the fight does.
            FightLogic.StartFight(fight, FightFormat.Snake, FightFormat.Snake);
            while (fight.Status == FightStatus.Fight) FightLogic.NextTurn(fight);
            Assert.Equal(FightStatus.End, fight.Status);
            // After EndFight, each side's remaining soldiers (GetArmyAmount with false) must equal
            // its general's Army and the opponent's id its LastFightGeneralId. A dead leader must
            // leave the battle army Dead.
            FightLogic.EndFight(fight);
            foreach (var army in fight.Armies)
            {
                Assert.Equal(FightArmyLogic.GetArmyAmount(army, false), army.BattleArmy.General.Army);
                Assert.Equal(army.OpponentArmy.General.Data.Id, army.BattleArmy.LastFightGeneralId);
                if (army.Leader.Status == FightUnitStatus.Dead) Assert.Equal(BattleArmyStatus.Dead, army.BattleArmy.Status);
            }
        }

        [Fact]
        public void AnAttackerWhoFleesLosesAndMainGetsBackHisGeneralAndSupplies()
        {
            AttackFromMain();
            var changan = GameData.GetCityById(2);
            // The expected gold is city 2's treasury plus the gold the attack corps carried, both
            // read before the flight.
            var gold = changan.Gold + Current.AttackCorps.Gold;
            var leader = Current.PlayerCorps.Leader.General.Data;
            // The player flees, picks City_2 as the destination, confirms and dismisses the
            // result.
            Play.Run("click " + BATTLE + "BattleCommand/btnFlee", "click " + BATTLE + "BattleFleeCitySelect/Cities/City_2",
                "click " + BATTLE + "BattleCommand/btnConfirm", "wait 50", "click " + BATTLE + "BattleResult/btnOK", "wait 50");
            Assert.Equal(BattleSide.Defence, Current.WinSide);
            Assert.Contains("scene Main", Play.Run("show"));
            // City 7 still belongs to kingdom 2, the defender, after the attacker fled.
            Assert.Equal(2, GameData.GetCityById(7).KingdomId);
            Assert.Equal(gold, changan.Gold);
            Assert.Contains(leader, changan.GetGenerals());
        }

        [Fact]
        public void ADuelLaidOverMainPlaysToItsWinnerAndHandsBack()
        {
            Play.NewGame(3, 0);
            var main = UnityEngine.Object.FindObjectOfType<Main>().gameObject;
            // The duel pits the first general of city 2 against the first of city 7. Main is
            // hidden and the Duel scene is added with main as the object to show again afterwards.
            Duel.Current = new Duel(GameData.GetCityById(2).GetGenerals()[0], GameData.GetCityById(7).GetGenerals()[0]);
            main.SetActive(false);
            AlleriaScene.AddScene("Duel", main);
            // Attack is clicked up to 100 times, 10 frames apart, until the duel's OK button
            // appears.
            for (int i = 0; i < 100 && !Play.Run("show").Contains("Canvas/btnOK"); i++) Play.Run("click Canvas/Command/Attack", "wait 10");
            var winner = Duel.Current.Winner;
            var loser = winner.OpponentGeneral;
            Assert.NotEqual(FightUnitStatus.Active, loser.Status);
            // Out of stamina, the loser falls or flees.
            if (loser.General.CurrentStamina <= 0) Assert.Contains(loser.Status, new[] {FightUnitStatus.Dead, FightUnitStatus.Flee});
            // A new game counts this win exactly once.
            Assert.Equal(1, winner.General.Data.Career.DuelWin);
            Play.Run("click Canvas/btnOK", "wait 5");
            // Clicking OK closes the duel and sets Main active again.
            Assert.True(main.activeSelf);
        }

        [Fact]
        public void StratagemsFitTheTargetsTerrainAndFireBurnsHarderInForests()
        {
            AttackFromMain();
            BattleArmy caster = Current.PlayerCorps.Leader, target = Current.AICorps.Leader;
            // cast puts the target on the first cell of the given terrain and returns the first
            // damage entry when the stratagem is allowed there, or null when it is not.
            Func<TerrainType, BattleStrategy, BattleStrategyDamage> cast = (terrain, strategy) =>
            {
                const int W = BattleField.WIDTH;
                // Index i maps to (i % W, i / W), scanning row by row from (0,0). First throws if
                // the map has no cell of that terrain.
                target.Location = Enumerable.Range(0, W * BattleField.HEIGHT).Select(i => new Point(i % W, i / W)).First(p => Current.BattleField.GetTerrainByPoint(p) == terrain);
                return BattleStrategyLogic.CheckStrategyUsable(caster, target, strategy) ? BattleStrategyLogic.CalculateStrategyDamage(caster, target, strategy)[0] : null;
            };
            Assert.Null(cast(TerrainType.River, BattleStrategy.Fire));
            Assert.Null(cast(TerrainType.Plain, BattleStrategy.Water));
            Assert.NotNull(cast(TerrainType.River, BattleStrategy.Water));
            // 15% plus a fifth of the lead in intelligence, within 5 to 40.
            var power = GameMath.Clamp(15 + (caster.General.Intelligence - target.General.Intelligence) / 5, 5, 40);
            var plain = cast(TerrainType.Plain, BattleStrategy.Fire).ArmyReduce;
            // In integer arithmetic, 900 soldiers at 21 lose 900 * 21 / 100 = 189.
            Assert.Equal(target.General.Army * power / 100, plain);
            // Forest burns half as much again, rounded down: 189 * 3 / 2 = 283.
            Assert.Equal(plain * 3 / 2, cast(TerrainType.Forest, BattleStrategy.Fire).ArmyReduce);
        }

        [Fact]
        public void TheDuelAIAttacksWhenStrongerAndHoldsBackWhenWeaker()
        {
            GameData.InitGameData(false);
            GameData.StartGamePlay(GameData.GetScenarioById(3), Difficulty.General);
            General strong = GameData.GetGeneralById(18), weak = GameData.GetGeneralById(31);
            // The two duels swap the pair, so general 18 is the AI side in strongAI and general 31
            // in weakAI.
            var strongAI = new Duel(weak, strong);
            var weakAI = new Duel(strong, weak);
            // Each AI's command is sampled 200 times, so the asserts bound rates. The strong AI
            // needs over 100 attacks, and the weak one fewer than a quarter of the strong count:
            // 160 strong attacks allow the weak AI at most 39.
            int strongAttacks = Enumerable.Range(0, 200).Count(i => Game.AI.AIMethod.Duel_Command(strongAI.AIGeneral, strongAI.PlayerGeneral) == DuelCommand.Attack);
            int weakAttacks = Enumerable.Range(0, 200).Count(i => Game.AI.AIMethod.Duel_Command(weakAI.AIGeneral, weakAI.PlayerGeneral) == DuelCommand.Attack);
            Assert.True(strongAttacks > 100, "strong AI attacked " + strongAttacks);
            Assert.True(weakAttacks < strongAttacks / 4, "weak AI attacked " + weakAttacks);
        }

        [Fact]
        public void AnAttackOnAFreeCityTakesItWithoutABattle()
        {
            // The same orders are sent against city 6. City 6 then belongs to kingdom 1 with 夏侯惇
            // in it, and no battle screen was needed.
            AttackFromMain(6);
            var city = GameData.GetCityById(6);
            Assert.Equal(1, city.KingdomId);
            Assert.Contains(city.GetGenerals(), g => g.Name == "夏侯惇");
        }
    }
}
