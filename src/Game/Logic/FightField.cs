namespace Game.Logic
{
    public class FightField
    {
    }
}
