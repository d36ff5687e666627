namespace Game.Logic
{
    public class PathSpot
    {
    }
}
