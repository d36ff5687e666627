/*
 * What one unit does in its action: follow its command (wait, advance, close on the enemy general,
 * hold in defence, or flee toward its own edge of the field), strike the enemy in reach with
 * CoreMethod.Fight_GetDamage, and take the losses. A general's amount is his stamina: at zero he
 * escapes (CoreMethod.Fight_FleeFromDead) or falls.
 */
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    public static class FightUnitLogic
    {
        /// <summary>
        /// The cell on the army's own edge of the field, in the unit's row.
        /// </summary>
        public static Point GetFleeLocation(FightUnit unit)
        {
            var x = FightArmyLogic.GetBackwardDirection(unit.Army) == FightUnitDirection.Left ? 0 : FightField.WIDTH - 1;
            return new Point(x, unit.Location.Y);
        }

        /// <summary>
        /// One action of the unit by its command. A unit of an army bound by Stop does not move.
        /// </summary>
        public static void PerformCommand(FightUnit unit)
        {
            if (unit.Status != FightUnitStatus.Active) return;
            bool attackSelf;
            SkillLogic.ApplyFightPerformCommand(unit, out attackSelf);
            if (attackSelf)
            {
                var friend = unit.Army.Units.Where(u => u != unit && u.Status == FightUnitStatus.Active && u.Type != FightUnitType.General)
                    .FirstOrDefault(u => Point.Range(u.Location, unit.Location) <= unit.AttackRange);
                if (friend != null)
                {
                    Attack(unit, friend);
                    return;
                }
            }
            var canMove = !FightArmyLogic.HasStrategy(unit.Army, FightStrategy.Stop);
            var enemyLeader = unit.Army.OpponentArmy.Leader;
            switch (unit.Command)
            {
                case FightCommand.Flee:
                    var fleeLocation = GetFleeLocation(unit);
                    if (unit.Location.X == fleeLocation.X)
                    {
                        if (unit.Type == FightUnitType.General) CoreMethod.Fight_FleeDamage(unit.Army.General);
                        unit.Status = FightUnitStatus.Flee;
                        return;
                    }
                    if (canMove) _step(unit, fleeLocation, FightArmyLogic.GetForwardDirection(unit.Army));
                    return;
                case FightCommand.Forward:
                    if (_attackInRange(unit)) return;
                    var nearest = unit.Army.OpponentArmy.Units.Where(u => u.Status == FightUnitStatus.Active)
                        .OrderBy(u => Point.Range(u.Location, unit.Location)).FirstOrDefault();
                    if (nearest != null && canMove) _step(unit, nearest.Location, FightUnitDirection.Middle);
                    return;
                case FightCommand.Surround:
                    if (enemyLeader.Status == FightUnitStatus.Active && Point.Range(enemyLeader.Location, unit.Location) <= unit.AttackRange)
                    {
                        Attack(unit, enemyLeader);
                        return;
                    }
                    if (canMove && enemyLeader.Status == FightUnitStatus.Active && _step(unit, enemyLeader.Location, FightUnitDirection.Middle)) return;
                    _attackInRange(unit);
                    return;
                default:
                    // Wait and Defence hold the place and strike what comes in reach.
                    _attackInRange(unit);
                    return;
            }
        }

        static bool _attackInRange(FightUnit unit)
        {
            var target = FightFieldLogic.FindBestTarget(unit, true, 0, false);
            if (target == null) return false;
            Attack(unit, target);
            return true;
        }

        static bool _step(FightUnit unit, Point location, FightUnitDirection impossibleDirection)
        {
            var direction = FightFieldLogic.FindTowardLocation(unit, location, impossibleDirection);
            if (direction == null) return false;
            unit.Location = FightFieldLogic.Move(unit.Location, direction.Value);
            return true;
        }

        /// <summary>
        /// A blow may be dodged (the rates' hit chance); a unit in Defence takes a third less. A
        /// return blow from skills hurts the attacker.
        /// </summary>
        public static void Attack(FightUnit attacker, FightUnit defender)
        {
            var hitRate = attacker.Army.UnitDamageRate[attacker.Type].CalAttackHitRate(100);
            hitRate = defender.Army.UnitDamageRate[defender.Type].CalDefenceHitRate(hitRate);
            if (!GameMath.Rate(hitRate, 100)) return;
            int damage, returnDamage;
            CoreMethod.Fight_GetDamage(attacker, defender, out damage, out returnDamage);
            if (defender.Command == FightCommand.Defence) damage = damage * 2 / 3;
            TakeDamage(attacker, defender, damage);
            if (returnDamage > 0) TakeDamage(defender, attacker, returnDamage);
        }

        /// <summary>
        /// Takes damage off the unit (off the general's stamina for a leader) and records the kill
        /// in the striking general's career.
        /// </summary>
        public static void TakeDamage(FightUnit attacker, FightUnit unit, int damage)
        {
            if (damage <= 0 || unit.Status != FightUnitStatus.Active) return;
            damage = System.Math.Min(damage, unit.Amount);
            var career = attacker.Army.General.Data.Career;
            if (unit.Type == FightUnitType.General)
            {
                var general = unit.Army.General;
                general.CurrentStamina = GameMath.Clamp(general.CurrentStamina - damage, 0, 99999);
                unit.Amount = general.CurrentStamina;
                if (unit.Amount > 0) return;
                if (CoreMethod.Fight_FleeFromDead(general)) unit.Status = FightUnitStatus.Flee;
                else
                {
                    unit.Status = FightUnitStatus.Dead;
                    if (attacker.Army != unit.Army) career.GeneralKill += 1;
                }
                return;
            }
            unit.Amount -= damage;
            if (attacker.Army != unit.Army) career.ArmyKillByFight += damage;
            if (unit.Amount <= 0)
            {
                unit.Amount = 0;
                unit.Status = FightUnitStatus.Dead;
            }
        }
    }
}
