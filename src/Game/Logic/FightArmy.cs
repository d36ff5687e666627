/*
 * One side of a fight: the battle army's general as the leader unit and his soldiers split into
 * troops by type (CoreMethod.Fight_GetUnitCountByType, then the general's skills), the strategy
 * points and the strategies in force with their remaining turns, and the damage rates skills set.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    public class FightArmy
    {
        public FightArmy(Fight fight, BattleArmy battleArmy, FightSide side)
        {
            CurrentFight = fight;
            BattleArmy = battleArmy;
            Side = side;
            Strategies = new Dictionary<FightStrategy, int>();
            UnitDamageRate = new Dictionary<FightUnitType, DamageRate>();
            foreach (var type in new[] {FightUnitType.General, FightUnitType.Cavary, FightUnitType.Archer, FightUnitType.Infantry})
                UnitDamageRate.Add(type, new DamageRate());

            Leader = new FightUnit(this, FightUnitType.General, General.CurrentStamina);
            Units = new List<FightUnit> {Leader};
            var counts = CoreMethod.Fight_GetUnitCountByType(General, fight.InCastle && side == FightSide.Defender);
            SkillLogic.ApplyFightUnitAmount(this, counts);
            int unitCount = counts.Values.Sum();
            int soldiers = General.Army;
            int index = 0;
            // The soldiers are shared out evenly, the first troops taking the remainder.
            foreach (var type in new[] {FightUnitType.Infantry, FightUnitType.Cavary, FightUnitType.Archer})
            {
                for (int i = 0; i < counts[type]; i++, index++)
                {
                    int amount = soldiers / unitCount + (index < soldiers % unitCount ? 1 : 0);
                    if (amount > 0) Units.Add(new FightUnit(this, type, amount));
                }
            }
        }

        public Fight CurrentFight { get; private set; }
        public BattleArmy BattleArmy { get; private set; }
        public GeneralWrapper General { get { return BattleArmy.General; } }
        public FightSide Side { get; private set; }
        public bool IsAI { get { return BattleArmy.Corps.IsAI; } }
        public FightUnit Leader { get; private set; }
        public List<FightUnit> Units { get; private set; }
        public int StrategyPoint { get; set; }
        /// <summary>
        /// Strategies in force on this army and their remaining turns. Stop is kept on the army it
        /// binds, the other lasting strategies on the army that used them.
        /// </summary>
        public Dictionary<FightStrategy, int> Strategies { get; private set; }
        public Dictionary<FightUnitType, DamageRate> UnitDamageRate { get; private set; }

        public FightArmy OpponentArmy
        {
            get { return CurrentFight.Attacker == this ? CurrentFight.Defender : CurrentFight.Attacker; }
        }
    }
}
