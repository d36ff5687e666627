namespace Game.Data
{
    public class City
    {
    }
}
