/*
 * The rules of battle stratagems (计策). A stratagem is cast on an enemy army within cast range
 * (CoreMethod.Battle_GetStrategyCastRange): whether it can be used there depends on the target's
 * terrain and the enemies standing round him; whether it works on CoreMethod's success rate; and
 * what it does (soldiers, stamina and food lost, confusion, defection) on the caster's
 * intelligence against the target's, or force for Hit. Skills adjust every step through SkillLogic.
 * Stratagems that outlast their cast (confusion, ambushes) are left on the army they hold as a
 * BattleDelayStrategy (BattleArmy.SetDelayStrategy), a confusion until the battle's turn count
 * passes it, an ambush until it springs.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    public static class BattleStrategyLogic
    {
        /// <summary>
        /// The stratagem the player picked from the list, cast once he picks a target.
        /// </summary>
        public static BattleStrategy CurrentStrategy { get; set; }

        public static void Initialize()
        {
            CurrentStrategy = BattleStrategy.None;
            GeneralWrapper.ClearLastingBuffs();
        }

        /// <summary>
        /// The enemies next to the target (his own corps' active armies one cell away).
        /// </summary>
        static BattleArmy[] _roundFriends(BattleArmy target)
        {
            return target.Corps.ActiveArmies.Where(a => a != target && Point.Range(a.Location, target.Location) <= 1).ToArray();
        }

        /// <summary>
        /// Whether the stratagem can be aimed at the target where he stands: fire burns nowhere on
        /// a river, water works only there, rocks fall only in the mountains, traps and ambushes
        /// are not laid against a castle, Chain binds ships on the river to a neighbour also
        /// afloat, TurnKill needs a neighbour to turn him on, Together two of them, and Befriend
        /// wins no corps leader.
        /// </summary>
        public static bool CheckStrategyUsable(BattleArmy caster, BattleArmy target, BattleStrategy strategy)
        {
            if (target.Status != BattleArmyStatus.Active || target.Corps == caster.Corps) return false;
            var terrain = target.Terrain;
            var friends = _roundFriends(target);
            bool usable;
            switch (strategy)
            {
                case BattleStrategy.Fire:
                case BattleStrategy.FireArrow:
                case BattleStrategy.Flame:
                    usable = terrain != TerrainType.River;
                    break;
                case BattleStrategy.Trap:
                    usable = terrain == TerrainType.Plain || terrain == TerrainType.Forest || terrain == TerrainType.Mounain;
                    break;
                case BattleStrategy.Hit:
                case BattleStrategy.False:
                case BattleStrategy.Ambush:
                    usable = terrain != TerrainType.Castle;
                    break;
                case BattleStrategy.Water:
                    usable = terrain == TerrainType.River;
                    break;
                case BattleStrategy.TurnKill:
                    usable = friends.Length > 0;
                    break;
                case BattleStrategy.Together:
                    usable = friends.Length > 1;
                    break;
                case BattleStrategy.Befriend:
                    usable = !target.IsLeader;
                    break;
                case BattleStrategy.Rock:
                    usable = terrain == TerrainType.Mounain;
                    break;
                case BattleStrategy.Chain:
                    usable = terrain == TerrainType.River && friends.Any(f => f.Terrain == TerrainType.River);
                    break;
                case BattleStrategy.Flood:
                    usable = terrain == TerrainType.Castle || terrain == TerrainType.Plain;
                    break;
                case BattleStrategy.CrossBow:
                case BattleStrategy.Voodoo:
                    usable = true;
                    break;
                default:
                    return false;
            }
            return SkillLogic.ApplyBattleStrategyUsable(caster, target, strategy, friends, usable);
        }

        /// <summary>
        /// Rolls CoreMethod's success rate; skills may turn the outcome.
        /// </summary>
        public static bool CheckStrategySuccess(BattleArmy caster, BattleArmy target, BattleStrategy strategy)
        {
            var success = GameMath.Rate(CoreMethod.Battle_StrategySuccessRate(caster, target, strategy), 100);
            SkillLogic.ApplyBattleStrategySuccess(caster, target, strategy, ref success);
            return success;
        }

        /// <summary>
        /// What the stratagem would do, changing nothing (the AI weighs it before casting). The
        /// power is a percent of the target's soldiers, 15 plus a fifth of the caster's lead in
        /// intelligence (force for Hit), kept between 5 and 40; terrain and the stratagem scale it.
        /// The main target comes first; stratagems that reach the neighbours add an entry each.
        /// </summary>
        public static BattleStrategyDamage[] CalculateStrategyDamage(BattleArmy caster, BattleArmy target, BattleStrategy strategy)
        {
            var casterGeneral = caster.General;
            var targetGeneral = target.General;
            var power = strategy == BattleStrategy.Hit
                ? GameMath.Clamp(15 + (casterGeneral.Force - targetGeneral.Force) / 5, 5, 40)
                : GameMath.Clamp(15 + (casterGeneral.Intelligence - targetGeneral.Intelligence) / 5, 5, 40);
            var main = new BattleStrategyDamage(target, true);
            var damages = new List<BattleStrategyDamage> {main};
            var army = targetGeneral.Army;
            var food = target.Corps.Food;
            var friends = _roundFriends(target);
            switch (strategy)
            {
                case BattleStrategy.Fire:
                    main.ArmyReduce = army * power / 100;
                    if (target.Terrain == TerrainType.Forest) main.ArmyReduce = main.ArmyReduce * 3 / 2;
                    if (target.Terrain == TerrainType.Castle) main.ArmyReduce /= 2;
                    break;
                case BattleStrategy.Trap:
                case BattleStrategy.Hit:
                    main.ArmyReduce = army * power / 100;
                    main.StaminaReduce = power / 2;
                    break;
                case BattleStrategy.False:
                    main.StaminaReduce = power / 2;
                    main.StopTurn = 1;
                    break;
                case BattleStrategy.Water:
                    main.ArmyReduce = army * power / 100;
                    main.StopTurn = 1;
                    break;
                case BattleStrategy.FireArrow:
                    main.FoodReduce = food * power / 100;
                    break;
                case BattleStrategy.TurnKill:
                    // The target falls on his neighbour, and both bleed.
                    main.ArmyReduce = army * power / 100;
                    var turned = friends.OrderByDescending(f => f.General.Army).FirstOrDefault();
                    if (turned != null) damages.Add(new BattleStrategyDamage(turned, false) {ArmyReduce = turned.General.Army * power / 200});
                    break;
                case BattleStrategy.Together:
                    main.ArmyReduce = army * power / 200;
                    foreach (var friend in friends)
                        damages.Add(new BattleStrategyDamage(friend, false) {ArmyReduce = friend.General.Army * power / 200});
                    break;
                case BattleStrategy.Befriend:
                    // The enemy loses the soldiers who follow him over.
                    main.ArmyReduce = army;
                    main.Betray = true;
                    break;
                case BattleStrategy.Rock:
                    main.ArmyReduce = army * power * 3 / 200;
                    main.StaminaReduce = power / 2;
                    break;
                case BattleStrategy.Chain:
                    main.ArmyReduce = army * power / 200;
                    main.StopTurn = 1;
                    foreach (var friend in friends.Where(f => f.Terrain != TerrainType.Castle))
                        damages.Add(new BattleStrategyDamage(friend, false) {ArmyReduce = friend.General.Army * power / 200, StopTurn = 1});
                    break;
                case BattleStrategy.Ambush:
                    // A fifth of the caster's soldiers, at most 300, lie in wait where the target stands.
                    main.SelfArmyReduce = GameMath.Clamp(casterGeneral.Army / 5, 0, 300);
                    break;
                case BattleStrategy.Flood:
                    main.ArmyReduce = army * power / 100 * (target.Terrain == TerrainType.Castle ? 2 : 1);
                    main.FoodReduce = food * power / 200;
                    break;
                case BattleStrategy.CrossBow:
                    main.ArmyReduce = army * power * 3 / 200;
                    break;
                case BattleStrategy.Flame:
                    main.ArmyReduce = army * power * 3 / 200;
                    main.FoodReduce = food * power / 200;
                    break;
                case BattleStrategy.Voodoo:
                    main.StaminaReduce = power / 2;
                    main.StopTurn = 2;
                    break;
            }
            var result = damages.ToArray();
            SkillLogic.ApplyBattleStrategyDamage(caster, target, strategy, result);
            return result;
        }

        /// <summary>
        /// Pays the cost and applies the damages: losses are cut to what the receiver has (the
        /// entries then tell the real losses), stamina stays at 1 or more, confusion holds the
        /// receiver for StopTurn of his turns, a defector's army leaves his corps and joins the
        /// caster's with its soldiers, and an Ambush lies in wait for the main target. The
        /// caster's career counts the success and the soldiers killed.
        /// </summary>
        public static void FinalizeStrategy(BattleArmy caster, BattleStrategyDamage[] damages, BattleStrategy strategy)
        {
            caster.SpendActionPoint(CoreMethod.Battle_GetStrategyCost(caster, strategy));
            var career = caster.General.Data.Career;
            career.StrategySuccess += 1;
            var turn = caster.Corps.Battle.Turn;
            foreach (var d in damages)
            {
                var receiver = d.Receiver;
                var general = receiver.General;
                d.ArmyReduce = GameMath.Clamp(d.ArmyReduce, 0, general.Army);
                if (!d.Betray)
                {
                    general.Army -= d.ArmyReduce;
                    career.ArmyKillByStategy += d.ArmyReduce;
                }
                if (d.StaminaReduce > 0) general.CurrentStamina = GameMath.Clamp(general.CurrentStamina - d.StaminaReduce, 1, 99999);
                d.FoodReduce = GameMath.Clamp(d.FoodReduce, 0, receiver.Corps.Food);
                receiver.Corps.Food -= d.FoodReduce;
                caster.General.Army += d.SelfArmyRestore - d.SelfArmyReduce;
                if (d.StopTurn > 0)
                    receiver.SetDelayStrategy(BattleDelayStrategyType.Debuff, new BattleDelayStrategy(BattleDelayStrategyType.Debuff, strategy, caster, receiver, receiver.Location, turn, turn + d.StopTurn * 2 - 1) {Stop = true});
                if (strategy == BattleStrategy.Ambush && d.IsMainTarget && d.SelfArmyReduce > 0)
                    receiver.SetDelayStrategy(BattleDelayStrategyType.Trigger, new BattleDelayStrategy(BattleDelayStrategyType.Trigger, strategy, caster, receiver, receiver.Location, turn, int.MaxValue) {Damage = d.SelfArmyReduce});
                if (d.Betray)
                {
                    receiver.Status = BattleArmyStatus.Hidden;
                    var joined = caster.Corps.Join(general.Data);
                    joined.Location = receiver.Location;
                }
            }
        }

        /// <summary>
        /// Springs an ambush on the target: the soldiers lying in wait kill as many, more or fewer
        /// by a hundredth per point of the caster's lead in intelligence (half of them at least),
        /// and throw a less clever target into confusion.
        /// </summary>
        public static void CalculateDelayStrategy(BattleDelayStrategy delayDamage, BattleArmy target)
        {
            var intelligenceLead = delayDamage.Caster.General.Intelligence - target.General.Intelligence;
            delayDamage.Damage = GameMath.Clamp(delayDamage.Damage * (100 + intelligenceLead) / 100, delayDamage.Damage / 2, 99999);
            delayDamage.Stop = intelligenceLead > 0;
            SkillLogic.ApplyDelayStrategy(delayDamage, target);
        }

        /// <summary>
        /// Applies a sprung ambush (the loss cut to the soldiers the target has, a confusion for
        /// his turn) and takes it off the field.
        /// </summary>
        public static void FinalizeDelayStrategy(BattleArmy target, BattleDelayStrategy delayDamage)
        {
            target.SetDelayStrategy(delayDamage.Type, null);
            delayDamage.Damage = GameMath.Clamp(delayDamage.Damage, 0, target.General.Army);
            target.General.Army -= delayDamage.Damage;
            delayDamage.CastGeneral.Career.ArmyKillByStategy += delayDamage.Damage;
            if (delayDamage.Stop)
            {
                var turn = target.Corps.Battle.Turn;
                target.SetDelayStrategy(BattleDelayStrategyType.Debuff, new BattleDelayStrategy(BattleDelayStrategyType.Debuff, delayDamage.Strategy, delayDamage.Caster, target, target.Location, turn, turn) {Stop = true});
            }
        }
    }
}
