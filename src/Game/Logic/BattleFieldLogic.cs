namespace Game.Logic
{
    public static class BattleFieldLogic
    {
    }
}
