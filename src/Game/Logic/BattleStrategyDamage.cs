namespace Game.Logic
{
    public class BattleStrategyDamage
    {
    }
}
