namespace Game.Logic
{
    public static class SpecialGeneralLogic
    {
    }
}
