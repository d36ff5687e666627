namespace Game.Logic
{
    public static class GameParams
    {
    }
}
