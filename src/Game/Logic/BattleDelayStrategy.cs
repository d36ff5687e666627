namespace Game.Logic
{
    public class BattleDelayStrategy
    {
    }
}
