namespace Game.Data
{
    public class GeneralCareer
    {
    }
}
