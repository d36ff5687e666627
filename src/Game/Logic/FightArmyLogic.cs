namespace Game.Logic
{
    public static class FightArmyLogic
    {
    }
}
