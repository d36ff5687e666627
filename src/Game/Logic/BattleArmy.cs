namespace Game.Logic
{
    public class BattleArmy
    {
    }
}
