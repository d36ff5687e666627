namespace Game.Logic
{
    public static class CheatLogic
    {
    }
}
