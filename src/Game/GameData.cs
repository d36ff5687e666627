namespace Game
{
    public static class GameData
    {
    }
    public static class GameMath
    {
    }
}
