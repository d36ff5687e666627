namespace Game.Logic
{
    public class Battle
    {
    }
}
