namespace Game.Logic
{
    public class Duel
    {
    }
}
