namespace Game.Logic
{
    public static class GameEventLogic
    {
    }
}
