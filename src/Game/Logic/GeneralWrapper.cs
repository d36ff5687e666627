namespace Game.Logic
{
    public class GeneralWrapper
    {
    }
}
