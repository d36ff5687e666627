namespace Game.Logic
{
    public static class CityLogic
    {
    }
}
