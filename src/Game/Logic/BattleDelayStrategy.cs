/*
 * A strategy whose effect outlasts its cast, left on the army it holds (the Receiver). A Debuff
 * holds him stopped (in confusion) until the battle's turn count passes ExpireTurn; a Trigger is an
 * ambush laid at Location against him, to spring on him at his turn
 * (BattleStrategyLogic.CalculateDelayStrategy works out its Damage, FinalizeDelayStrategy applies
 * it and takes it off).
 */
using Game.Data;

namespace Game.Logic
{
    public class BattleDelayStrategy
    {
        private bool _stop;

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

        /// <summary>
        /// The receiver can't act; it ends once the battle's turn count passes ExpireTurn.
        /// </summary>
        public bool Stop
        {
            get { return _stop && Receiver.Corps.Battle.Turn <= ExpireTurn; }
            set { _stop = value; }
        }
    }
}
