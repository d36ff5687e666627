namespace Game.Data
{
    public class Equipment
    {
    }
}
