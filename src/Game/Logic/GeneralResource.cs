namespace Game.Logic
{
    public class GeneralResource : Resource
    {
    }
}
