/*
 * Steps of a command's input flow and the choices offered by an adventure.
 */
using System.ComponentModel;

namespace Game.Logic
{
    /// <summary>
    /// Values are grouped by tens according to what is being chosen: 10s own cities, 20s other
    /// cities, 30s own generals, 40 other generals, 50s resources, 60s equipment, 70s recruits and
    /// kingdoms, 80s results and battles, 90s confirmation. None is -1, which is why the base is a
    /// signed short.
    /// </summary>
    public enum CommandStep : short
    {
        None = -1,
        SelectOrder = 0,

        SelectSelfCity = 10,
        SelectSelfConnectedCity = 11,
        SelectSelfCityWithoutSelf = 12,

        SelectOtherCity = 20,
        SelectAttackableCity = 21,

        SelectOtherKingdomCity = 22,

        SelectOtherKingdomConnectedCity = 23,

        SelectSelfGeneral = 30,
        SelectSelfGenerals = 31,
        SelectSelfGeneralWithArmy = 32,
        SelectSelfLeaderForArmy = 33,
        SelectSelfOtherGeneral = 34,
        SelectOtherGeneral = 40,

        SelectGoldFood = 50,
        SelectGold = 51,
        SelectFood = 52,
        SelectTreasure = 53,
        SelectGoldFoodTreasure = 54,

        SelectEquipment = 60,
        ExchangeEquipment = 61,
        Adventure = 62,

        SelectRecruiment = 70,
        SelectKingdom = 71,
        SelectAttorney = 72,

        SelectHandleResult = 80,
        SelectStartBattle = 81,
        StartDuel = 82,

        Confirmation = 90,
        Processing = 91,
        Result = 92,
        Save = 98,
        Exit = 99
    }

    /// <summary>
    /// None is 0, and the six real choices run from 1 to 6.
    /// </summary>
    public enum AdventureChoice
    {
        None = 0,
        NoReaction = None,
        [Description("升级武将")]
        UpgradeGeneral = 1,
        [Description("变幻兵种")]
        RollArmyType = 2,
        [Description("召唤先将")]
        RecallDeadGeneral = 3,
        [Description("遗忘低级技能")]
        ForgetSkill4 = 4,
        [Description("遗忘高级技能")]
        ForgetSkill8 = 5,
        [Description("遗忘神级技能")]
        ForgetSkill12 = 6
    }
}
