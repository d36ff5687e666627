namespace Game.Data
{
    public class GameEvent
    {
    }
}
