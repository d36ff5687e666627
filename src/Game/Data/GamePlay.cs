namespace Game.Data
{
    public class GamePlay
    {
    }
}
