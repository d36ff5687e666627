/*
 * Events raised during a battle; Win stands apart at 99 from the ordinary events 1 to 8.
 */
namespace Game.Logic
{
    public enum BattleEvent
    {
        ArmyFlee = 1, //士兵逃跑
        ArmyAttack = 2, //士兵攻击
        DayOut = 3, //天数结束
        FoodOut = 4, //粮食消耗
        GetWeapon = 5, //制造武器
        Study = 6, //学习兵法
        Cure = 7,//治疗士兵
        Search = 8,//搜索装备,
        Win = 99//战斗胜利
    }
}
