/*
 * Shared enumerations for game data: army, equipment, skills, tasks, terrain, city facilities,
 * generals, kingdoms and battle state. Description attributes carry the Chinese display labels.
 * Most values are explicit numbers, often on byte or ushort bases, so existing members must keep
 * their numbers when new ones are added.
 */
using System;
using System.ComponentModel;

namespace Game.Data
{
    /// <summary>
    /// 兵种
    /// </summary>
    [Serializable]
    public enum ArmyType
    {
        [Description("未知")]
        None = 0,
        [Description("平军")]
        Plain = 1,
        [Description("山军")]
        Mountain = 2,
        [Description("水军")]
        Navy = 3,
    }

    /// <summary>
    /// Bit flags, so sources combine: CityShop | General is 5.
    /// </summary>
    [Flags]
    public enum EquipmentGainMethod
    {
        CityShop = 1,
        BattleShop = 2,
        General = 4,
        BattleField = 8
    }

    [Serializable]
    public enum EquipmentType
    {
        /// <summary>
        /// All has no label, unlike the concrete weapon and armour types.
        /// </summary>
        All = 0,
        [Description("宝刀")]
        Blade = 1,
        [Description("宝剑")]
        Sword = 2,
        [Description("长枪")]
        Spear = 3,
        [Description("盔甲")]
        Armor = 4,
    }

    /// <summary>
    /// Bit flags with None as the empty set; Main | Duel is 9.
    /// </summary>
    [Flags]
    public enum SkillType
    {
        None = 0,
        Main = 1,
        Battle = 2,
        Fight = 4,
        Duel = 8,
        Special = 16,
        Forge = 32
    }

    [Serializable]
    public enum TaskType : byte
    {
        None = 0,
        [Description("救援武将")]
        RescueGeneral = 1,
        [Description("寻找武将")]
        SearchGeneral = 2,
        [Description("讨伐武将")]
        FightGeneral = 3,
        [Description("寻找装备")]
        PurchaseEquipment = 4,
    }


    /// <summary>
    /// The values are explicit and unordered, stored as ushort. A raw number that matches none of
    /// them still converts without error but names no member.
    /// </summary>
    [Serializable]
    public enum TerrainType : ushort
    {
        Plain = 45,
        Forest = 42,
        Mounain = 94,
        River = 61,
        School = 83,
        Hopital = 72,
        Weapon = 87,
        Castle = 67
    }

    /// <summary>
    /// As with terrain, these numbers are fixed and do not form a sequence, so compare by member
    /// rather than by range.
    /// </summary>
    [Serializable]
    public enum CityMarket : uint
    {
        [Description("武")]
        WeaponHouse = 87,
        [Description("学")]
        School = 90,
        [Description("医")]
        Hospital = 89,
        [Description("市")]
        Market = 83,
    }


    /// <summary>
    /// The numbering jumps from 3 to 9 and 10, so a range check such as status &lt;= Dismissed
    /// excludes Dead and Hidden.
    /// </summary>
    public enum GeneralStatus
    {
        [Description("未")]
        NotStart = 0,

        [Description("仕")]
        Employed = 1,

        [Description("待")]
        Started = 2,

        [Description("野")]
        Dismissed = 3,

        [Description("死")]
        Dead = 9,

        [Description("隐")]
        Hidden = 10,

        None = NotStart,
        Available = NotStart,
        Idle = Dismissed,
    }

    /// <summary>
    /// Starts at 1, so a zero-initialized field holds no named status.
    /// </summary>
    public enum KingdomStatus
    {
        Running = 1,
        Exile = 2,
        Extinct = 3
    }
    public enum GeneralForm
    {
        [Description("人将")]
        Human = 0,
        [Description("神将")]
        God = 1,
        [Description("鬼将")]
        Ghost = 2,
        [Description("魔将")]
        Boss = 3
    }

    public enum GeneralStartMethod
    {
        [Description("任意")]
        Any = 0,
        [Description("跟随")]
        Folllow = 1,
        [Description("说服")]
        Persuade = 2,
        [Description("加盟")]
        Join = 3,
        [Description("特殊")]
        Special = 4,
        [Description("战场")]
        BattleField = 5
    }

    public enum GeneralSex : byte
    {
        None = 0,
        Nothing = None,
        [Description("英雄")]
        Man = 1,
        [Description("美女")]
        Woman = 2,
    }

    /// <summary>
    /// Alliance is the only relation; its value is 1, so 0 names no relation.
    /// </summary>
    public enum KingdomDiplomacyType
    {
        Alliance = 1,
    }

    public enum TaskReward : byte
    {
        None = 0,

        [Description("获得武将")]
        GainGeneral = 1,

        [Description("获得装备")]
        GainEquipment = 2,

        [Description("获得4级技能")]
        GainSkill4 = 3,

        [Description("获得8级技能")]
        GainSkill8 = 4,
    }

    public enum TaskStatus : byte
    {
        None = 0,
        [Description("进行中")]
        Running = 1,
        [Description("成功 ")]
        Success = 2,
        [Description("失败")]
        Fail = 3
    }

    public enum BattleSide:  byte
    {
        None = 0,
        Defence = 1,
        Attack = 2,
        Both = 3,
        Observer = 4
    }

    /// <summary>
    /// Values run 0 to 5 in declaration order, so numeric comparisons follow that order.
    /// </summary>
    public enum BattleStage : byte
    {
        Deployment = 0,
        Starting = 1,
        AttackTurn = 2,
        DefenceTurn = 3,
        Finalize = 4,
        End = 5,
        Init = Deployment,
    }

    /// <summary>
    /// Values are consecutive from 0 to 16, with None as 0.
    /// </summary>
    public enum BattleStrategy : byte
    {
        [Description("无")]
        None = 0,
        [Description("火计")]
        Fire = 1,
        [Description("陷阱")]
        Trap = 2,
        [Description("要击")]
        Hit = 3,
        [Description("虚兵")]
        False = 4,
        [Description("乱水")]
        Water = 5,
        [Description("火箭")]
        FireArrow = 6,
        [Description("伪击转杀")]
        TurnKill = 7,
        [Description("共杀")]
        Together = 8,
        [Description("笼络")]
        Befriend = 9,
        [Description("落石")]
        Rock = 10,
        [Description("连环")]
        Chain = 11,
        [Description("十面埋伏")]
        Ambush = 12,
        [Description("水攻")]
        Flood = 13,
        [Description("连弩")]
        CrossBow = 14,
        [Description("劫火")]
        Flame = 15,
        [Description("奇门遁甲")]
        Voodoo = 16
    }


    public enum BattleDelayStrategyType : byte
    {
        None = 0,
        Trigger = 1,
        Debuff = 2,
        Buff = 3
    }

    /// <summary>
    /// No member has value 0, so a default value is not a valid status.
    /// </summary>
    public enum BattleArmyStatus : byte
    {
        Active = 1,
        Flee = 2, // 逃跑
        Captured = 3, // 俘虏
        Dismiss = 4, // 遗放
        Dead = 5,
        Hidden = 6, // 隐藏
    }

    public enum BuffType : byte
    {
        None = 0,
        Self = 1,
        Buff = 2, //战术增益
        Debuff = 3 //战术减益
    }

    public enum BuffSource : byte
    {
        None = 0,
        Skill = 1, //技能
        Equipment = 2, //装备
    }
}
