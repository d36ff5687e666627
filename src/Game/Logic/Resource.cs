namespace Game.Logic
{
    public class Resource
    {
    }
}
