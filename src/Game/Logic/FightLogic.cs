namespace Game.Logic
{
    public static class FightLogic
    {
    }
}
