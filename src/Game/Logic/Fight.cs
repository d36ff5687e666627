namespace Game.Logic
{
    public class Fight
    {
    }
}
