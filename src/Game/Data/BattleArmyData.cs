namespace Game.Data
{
    public class BattleArmyData
    {
    }
}
