namespace Game.Data
{
    public class Point
    {
    }
}
