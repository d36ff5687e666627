/*
 * Runs the fight in Current. StartFight sets both armies in their formations, applies the
 * generals' skills and gives each its strategy points; NextTurn lets every unit act by its command
 * (cavalry more than once), counts down the strategies and ends the fight once a leader has fallen,
 * fled or been taken, or after MAX_TURN turns. EndDuel brings a duel's outcome back into the fight
 * and EndFight writes the outcome to the battle armies: soldiers left, stamina, the leader's fate.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    public static class FightLogic
    {
        public const int MAX_TURN = 50;

        public static Fight Current;

        /// <summary>
        /// Places the armies (soldiers in front, infantry first and archers last, the general on
        /// the formation's first cell). Only a fight still in Prepare starts.
        /// </summary>
        public static void StartFight(Fight fight, FightFormat playerFormat, FightFormat aiFormat)
        {
            if (fight.Status != FightStatus.Prepare) return;
            foreach (var army in fight.Armies)
            {
                var points = CoreMethod.Fight_GetFormatPoints(army.IsAI ? aiFormat : playerFormat, army.IsAI);
                army.Leader.Location = points[0];
                var forward = FightArmyLogic.GetForwardDirection(army) == FightUnitDirection.Right ? 1 : -1;
                var cells = points.Skip(1).OrderByDescending(p => p.X * forward).ToArray();
                var soldiers = army.Units.Where(u => u.Type != FightUnitType.General)
                    .OrderBy(u => u.Type == FightUnitType.Infantry ? 0 : u.Type == FightUnitType.Cavary ? 1 : 2).ToArray();
                for (int i = 0; i < soldiers.Length; i++) soldiers[i].Location = cells[i];
            }
            SkillLogic.ApplyFightStart(fight);
            foreach (var army in fight.Armies) army.StrategyPoint = CoreMethod.Fight_GetStrategyPoint(army);
            fight.Turn = 0;
            fight.Status = FightStatus.Fight;
        }

        public static void NextTurn(Fight fight)
        {
            if (fight.Status != FightStatus.Fight) return;
            fight.Turn++;
            SkillLogic.ApplyFightTurn(fight);

            // The two armies' units take turns, attacker first; a unit with more actions acts
            // again in the later rounds.
            var order = new List<FightUnit>();
            var attackers = fight.Attacker.Units;
            var defenders = fight.Defender.Units;
            for (int i = 0; i < System.Math.Max(attackers.Count, defenders.Count); i++)
            {
                if (i < attackers.Count) order.Add(attackers[i]);
                if (i < defenders.Count) order.Add(defenders[i]);
            }
            var actions = order.ToDictionary(u => u, u => u.ActionCount);
            var rounds = actions.Values.DefaultIfEmpty(1).Max();
            for (int round = 0; round < rounds; round++)
            {
                foreach (var unit in order)
                {
                    if (round >= actions[unit]) continue;
                    FightUnitLogic.PerformCommand(unit);
                    if (CheckEnd(fight)) return;
                }
            }

            foreach (var army in fight.Armies)
                foreach (var strategy in army.Strategies.Keys.ToArray())
                    army.Strategies[strategy]--;
            if (!CheckEnd(fight) && fight.Turn >= MAX_TURN) fight.Status = FightStatus.End;
        }

        /// <summary>
        /// Ends the fight when either leader is no longer on the field.
        /// </summary>
        internal static bool CheckEnd(Fight fight)
        {
            if (fight.Armies.Any(a => a.Leader.Status != FightUnitStatus.Active)) fight.Status = FightStatus.End;
            return fight.Status == FightStatus.End;
        }

        /// <summary>
        /// The duel's loser leaves the fight as the duel left him (fallen, fled, captured or gone);
        /// stamina spent in the duel stays spent.
        /// </summary>
        public static void EndDuel(Fight fight, Duel duel)
        {
            foreach (var duelGeneral in duel.AllGenerals)
            {
                var army = fight.Armies.FirstOrDefault(a => a.General.Data == duelGeneral.General.Data);
                if (army == null) continue;
                army.General.CurrentStamina = duelGeneral.General.CurrentStamina;
                army.Leader.Amount = army.General.CurrentStamina;
                if (duelGeneral.Status != FightUnitStatus.Active) army.Leader.Status = duelGeneral.Status;
            }
            fight.Status = FightStatus.Fight;
            CheckEnd(fight);
        }

        /// <summary>
        /// Writes the outcome to the battle armies: the soldiers left, the opponent faced, and a
        /// fallen leader's fate (dead, fled, captured, or gone for one who left). The side whose
        /// leader still stands while the other's does not wins.
        /// </summary>
        public static void EndFight(Fight fight)
        {
            SkillLogic.ApplyFightEnd(fight);
            foreach (var army in fight.Armies)
            {
                var battleArmy = army.BattleArmy;
                battleArmy.General.Army = FightArmyLogic.GetArmyAmount(army, false);
                battleArmy.LastFightGeneralId = army.OpponentArmy.General.Data.Id;
                switch (army.Leader.Status)
                {
                    case FightUnitStatus.Dead:
                        battleArmy.Status = BattleArmyStatus.Dead;
                        break;
                    case FightUnitStatus.Flee:
                        battleArmy.Status = BattleArmyStatus.Flee;
                        break;
                    case FightUnitStatus.Capture:
                        battleArmy.Capture();
                        break;
                    case FightUnitStatus.Leave:
                        battleArmy.Status = BattleArmyStatus.Dismiss;
                        break;
                }
                if (army.Leader.Status == FightUnitStatus.Active && army.OpponentArmy.Leader.Status != FightUnitStatus.Active)
                {
                    army.General.Data.Career.FightWin += 1;
                    if (army.OpponentArmy.Leader.Status == FightUnitStatus.Capture) army.General.Data.Career.GeneralCapture += 1;
                }
            }
        }
    }
}
