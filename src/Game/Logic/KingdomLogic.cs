namespace Game.Logic
{
    public static class KingdomLogic
    {
    }
}
