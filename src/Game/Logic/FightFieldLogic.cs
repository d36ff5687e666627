namespace Game.Logic
{
    public static class FightFieldLogic
    {
    }
}
