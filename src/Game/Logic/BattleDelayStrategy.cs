/*
 * A strategy whose effect outlasts its cast. A Debuff holds an army stopped (in confusion) until
 * the battle's turn count passes ExpireTurn; a Trigger is an ambush laid at Location against the
 * Receiver, which springs on him at his next turn (BattleStrategyLogic.CalculateDelayStrategy
 * works out its Damage, FinalizeDelayStrategy applies it). BattleStrategyLogic keeps them.
 */
using Game.Data;

namespace Game.Logic
{
    public class BattleDelayStrategy
    {
        public BattleDelayStrategy(BattleDelayStrategyType type, BattleStrategy strategy, BattleArmy caster, BattleArmy receiver, Point location, int castTurn, int expireTurn)
        {
            Type = type;
            Strategy = strategy;
            Caster = caster;
            Receiver = receiver;
            Location = location;
            CastTurn = castTurn;
            ExpireTurn = expireTurn;
        }

        public BattleDelayStrategyType Type { get; private set; }
        public BattleStrategy Strategy { get; private set; }
        public BattleArmy Caster { get; private set; }
        public General CastGeneral { get { return Caster.General.Data; } }
        public BattleArmy Receiver { get; private set; }
        public Point Location { get; private set; }
        /// <summary>
        /// The battle's turn count when it was cast, and the last turn count it holds for.
        /// </summary>
        public int CastTurn { get; private set; }
        public int ExpireTurn { get; private set; }
        /// <summary>
        /// Soldiers laid in ambush; once sprung, the soldiers the receiver loses.
        /// </summary>
        public int Damage { get; set; }
        public bool Stop { get; set; }
    }
}
