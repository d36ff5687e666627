/*
 * One unit on the fight field: the general himself (Amount is his current stamina) or a troop of
 * soldiers of one type. It holds its place, the command it follows and its status; attack range
 * and actions per turn come from its type, the army's strategies and the general's skills.
 */
using Game.Data;

namespace Game.Logic
{
    public class FightUnit
    {
        public FightUnit(FightArmy army, FightUnitType type, int amount)
        {
            Army = army;
            Type = type;
            Amount = InitialAmount = amount;
            Status = FightUnitStatus.Active;
            Command = type == FightUnitType.General ? FightCommand.Wait : FightCommand.Forward;
        }

        public FightArmy Army { get; private set; }
        public FightUnitType Type { get; private set; }
        public int Amount { get; set; }
        public int InitialAmount { get; private set; }
        public Point Location { get; set; }
        public FightUnitStatus Status { get; set; }
        public FightCommand Command { get; set; }

        /// <summary>
        /// Archers shoot 2 cells (4 under LongBow), every other unit reaches the next cell.
        /// </summary>
        public int AttackRange
        {
            get
            {
                int range = 1;
                if (Type == FightUnitType.Archer)
                {
                    range = 2;
                    if (FightArmyLogic.HasStrategy(Army, FightStrategy.LongBow)) range += 2;
                }
                return SkillLogic.ApplyFightUnitAttackRange(this, range);
            }
        }

        /// <summary>
        /// Cavalry acts twice a turn, every other unit once.
        /// </summary>
        public int ActionCount
        {
            get { return SkillLogic.ApplyFightUnitActionCount(this, Type == FightUnitType.Cavary ? 2 : 1); }
        }
    }
}
