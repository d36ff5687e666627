/*
 * What a strategy does to one army it hits (the Receiver): soldiers, stamina and food lost, turns
 * of confusion, whether he goes over to the caster's side, and what the caster himself spends or
 * gains back in soldiers. One strategy may hit several armies; one of them is the main target.
 * SkillLogic.ApplyBattleStrategyDamage adjusts the entries before BattleStrategyLogic applies them.
 */
namespace Game.Logic
{
    public class BattleStrategyDamage
    {
        public BattleStrategyDamage(BattleArmy receiver, bool isMainTarget)
        {
            Receiver = receiver;
            IsMainTarget = isMainTarget;
        }

        public BattleArmy Receiver { get; private set; }
        public bool IsMainTarget { get; private set; }
        public int ArmyReduce { get; set; }
        public int StaminaReduce { get; set; }
        public int FoodReduce { get; set; }
        /// <summary>
        /// Turns the receiver stands in confusion, unable to act.
        /// </summary>
        public int StopTurn { get; set; }
        public bool Betray { get; set; }
        /// <summary>
        /// Soldiers the caster spends (for Ambush, those he leaves lying in wait).
        /// </summary>
        public int SelfArmyReduce { get; set; }
        public int SelfArmyRestore { get; set; }
    }
}
