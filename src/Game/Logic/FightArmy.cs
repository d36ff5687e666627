namespace Game.Logic
{
    public class FightArmy
    {
    }
}
