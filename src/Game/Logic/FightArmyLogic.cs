/*
 * Rules on a whole fight army: its soldiers counted, its direction of advance and retreat, whether
 * its leader is dying or the army is weak, and the skirmish strategies it uses with their strategy
 * points, success, duration and effect.
 */
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    public static class FightArmyLogic
    {
        /// <summary>
        /// The army's soldiers, leader left out: the troops' starting amounts when initial is set,
        /// else what stands on the field now.
        /// </summary>
        public static int GetArmyAmount(FightArmy army, bool initial)
        {
            return army.Units.Where(u => u.Type != FightUnitType.General).Sum(u => initial ? u.InitialAmount : _currentAmount(u));
        }

        public static int GetUnitAmountByType(FightArmy army, FightUnitType type, bool initial)
        {
            return army.Units.Where(u => u.Type == type).Sum(u => initial ? u.InitialAmount : _currentAmount(u));
        }

        static int _currentAmount(FightUnit unit)
        {
            return unit.Status == FightUnitStatus.Active ? unit.Amount : 0;
        }

        /// <summary>
        /// The player's army advances to the right, the AI's (drawn mirrored) to the left.
        /// </summary>
        public static FightUnitDirection GetForwardDirection(FightArmy army)
        {
            return army.IsAI ? FightUnitDirection.Left : FightUnitDirection.Right;
        }

        public static FightUnitDirection GetBackwardDirection(FightArmy army)
        {
            return army.IsAI ? FightUnitDirection.Right : FightUnitDirection.Left;
        }

        /// <summary>
        /// The leader has less than a third of his stamina left.
        /// </summary>
        public static bool IsLeaderDying(FightArmy army)
        {
            return army.Leader.Amount * 3 < army.General.Stamina;
        }

        /// <summary>
        /// Fewer than half of the starting soldiers stand, and fewer than the enemy's.
        /// </summary>
        public static bool IsWeak(FightArmy army)
        {
            var amount = GetArmyAmount(army, false);
            return amount * 2 < GetArmyAmount(army, true) && amount < GetArmyAmount(army.OpponentArmy, false);
        }

        public static bool HasStrategy(FightArmy army, FightStrategy strategy)
        {
            int turns;
            return army.Strategies.TryGetValue(strategy, out turns) && turns > 0;
        }

        /// <summary>
        /// Pays the cost and carries the strategy out. Stop binds the enemy when the user's
        /// intelligence wins the roll; Challenge turns the fight into a duel when the enemy general
        /// takes it up, the more readily the stronger he is; Bomb burns the square two cells ahead of
        /// the leader at once; LongBow, FireArrow and Raise last a few turns on the user's army.
        /// Returns whether it was carried out: false when it can't be paid or its roll fails.
        /// </summary>
        public static bool UseStrategy(FightArmy army, FightStrategy strategy)
        {
            var cost = CoreMethod.Fight_GetStrategyCost(strategy);
            if (strategy == FightStrategy.None || army.StrategyPoint < cost) return false;
            army.StrategyPoint -= cost;
            var opponent = army.OpponentArmy;
            var fight = army.CurrentFight;
            bool success = true;
            int turns = 3;
            switch (strategy)
            {
                case FightStrategy.Stop:
                    success = GameMath.Rate(GameMath.Clamp(50 + army.General.Intelligence - opponent.General.Intelligence, 5, 95), 100);
                    turns = 2;
                    break;
                case FightStrategy.Challenge:
                    var rate = GameMath.Clamp(50 + opponent.General.Force - army.General.Force, 0, 100);
                    rate = SkillLogic.ApplyFightDuelSuccessRate(army.General, opponent.General, rate);
                    success = CoreMethod.Fight_JudgeDuelSuccess(army, opponent) && GameMath.Rate(rate, 100);
                    turns = 0;
                    break;
                case FightStrategy.Bomb:
                    turns = 0;
                    break;
            }
            SkillLogic.ApplyFightStrategyUse(army, strategy, ref success, ref turns);
            if (!success) return false;

            army.General.Data.Career.StrategySuccess += 1;
            switch (strategy)
            {
                case FightStrategy.Stop:
                    opponent.Strategies[strategy] = turns;
                    break;
                case FightStrategy.Challenge:
                    Duel.Current = new Duel(fight.PlayerArmy.General.Data, fight.AIArmy.General.Data);
                    fight.Status = FightStatus.Duel;
                    break;
                case FightStrategy.Bomb:
                    var forward = GetForwardDirection(army);
                    var front = FightFieldLogic.Move(FightFieldLogic.Move(army.Leader.Location, forward), forward);
                    var points = FightFieldLogic.GetSquarePoints(front);
                    foreach (var unit in fight.GetAllActiveUnits().Where(u => points.Any(p => p.X == u.Location.X && p.Y == u.Location.Y)).ToArray())
                    {
                        FightUnitLogic.TakeDamage(army.Leader, unit, CoreMethod.Fight_GetBombDamage(army.Leader, unit));
                    }
                    FightLogic.CheckEnd(fight);
                    break;
                default:
                    army.Strategies[strategy] = turns;
                    break;
            }
            return true;
        }
    }
}
