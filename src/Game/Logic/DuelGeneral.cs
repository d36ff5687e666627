/*
 * One side of a duel: the general (his stamina is his life in the duel), the side he stands on,
 * his action points for the current turn, his status once he falls, flees, leaves or is taken,
 * and the per-command damage rates skills adjust.
 */
using System;
using System.Collections.Generic;
using Game.Data;

namespace Game.Logic
{
    public class DuelGeneral
    {
        public DuelGeneral(Duel duel, General general, DuelSide side)
        {
            CurrentDuel = duel;
            General = new GeneralWrapper(general);
            Side = side;
            Status = FightUnitStatus.Active;
            CommandDamageRate = new Dictionary<DuelCommand, DamageRate>();
            foreach (DuelCommand command in Enum.GetValues(typeof(DuelCommand)))
                CommandDamageRate[command] = new DamageRate();
        }

        public Duel CurrentDuel { get; private set; }
        public GeneralWrapper General { get; private set; }
        public DuelSide Side { get; private set; }
        public FightUnitStatus Status { get; set; }
        public int ActionPoint { get; set; }
        public Dictionary<DuelCommand, DamageRate> CommandDamageRate { get; private set; }

        public DuelGeneral OpponentGeneral
        {
            get { return CurrentDuel.GetGeneralBySide(Duel.GetOpponentSide(Side)); }
        }
    }
}
