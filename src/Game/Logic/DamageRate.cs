/*
 * Per-unit-type (fight) or per-command (duel) modifiers that skills edit. Rates are percentage
 * points added to a base of 0 and values are flat amounts: AttackRate 50 deals half again,
 * DefenceRate 50 takes two thirds and -50 takes double, hit rates shift the hit chance and
 * DodgeRate lowers the chance to be hit.
 */
using System;

namespace Game.Logic
{
    public class DamageRate
    {
        public int AttackRate { get; set; }
        public int DefenceRate { get; set; }
        public int AttackHitRate { get; set; }
        public int DefenceHitRate { get; set; }
        public int DodgeRate { get; set; }
        public int AttackValue { get; set; }
        public int DefenceValue { get; set; }

        public int CalAttackHitRate(int rate)
        {
            return rate + AttackHitRate;
        }

        public int CalDefenceHitRate(int rate)
        {
            return rate - DefenceHitRate - DodgeRate;
        }

        public int CalAttackDamage(int damage)
        {
            return Math.Max(0, damage * (100 + AttackRate) / 100 + AttackValue);
        }

        public int CalDefenceDamage(int damage)
        {
            return Math.Max(0, damage * 100 / Math.Max(10, 100 + DefenceRate) - DefenceValue);
        }
    }
}
