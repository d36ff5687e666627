namespace Game.Logic
{
    public class FightUnit
    {
    }
}
