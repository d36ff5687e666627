namespace Game.Data
{
    public class Kingdom
    {
    }
}
