namespace Game.Logic
{
    public static class BattleStrategyLogic
    {
    }
}
