namespace Game.Logic
{
    public static class FightUnitLogic
    {
    }
}
