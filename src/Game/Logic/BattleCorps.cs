namespace Game.Logic
{
    public class BattleCorps
    {
    }
}
