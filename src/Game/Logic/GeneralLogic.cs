namespace Game.Logic
{
    public static class GeneralLogic
    {
    }
}
