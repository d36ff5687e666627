/*
 * Holds the enumerations the game logic shares for play state, game events, difficulty, city
 * development, general selection, seasons, and battle and duel state, with no behaviour or shared
 * state. Many members carry explicit numbers with gaps between them, while others take the next
 * number after the member before. Inserting or reordering members can therefore change the number
 * an existing member stands for.
 */
using System;

namespace Game.Logic
{
    /// <summary>
    /// Values run 1 to 3; a field never assigned holds 0, which matches no member here.
    /// </summary>
    public enum GamePlayStatus
    {
        Running = 1,

        LoadingGame,
        BattleToMain,
    }

    /// <summary>
    /// Unnumbered members count up from the last explicit value: GainGold=1 gives Adventure=12, and
    /// Extinct=30 sets the start of the next run. Values 13 to 20 are free, so up to eight members
    /// can follow Adventure without shifting AttackPlayerCity=21.
    /// </summary>
    public enum GameEventType
    {
        GainGold = 1,
        GainFood,

        Flood,             //洪灾
        Drought,           //旱灾
        Locust,            //蝗灾
        Snow,              //雪灾
        Riot,              //暴动
        Employment,        //招贤

        MysticalGeneral,     //传说武将
        MysticalEquipment,   //传说装备


        BattleHero,        //战斗至勇  

        Adventure,         //奇遇

        AttackPlayerCity = 21,  //进攻玩家城池
        AttackOtherCity,   //进攻其他城池

        AttackSuccess,     //攻城成功
        AttackFail,        //攻城失败

        Sow,               //离间事件
        Instigate,         //挑拨事件
        Betray,            //叛变

        Extinct = 30,      //剧情：君主灭亡


        Win = 40,          //通关
        Lose,              //败亡

        /// <summary>
        /// Play_HeroTrain=89 makes the story triggers 89 through 93.
        /// </summary>
        Play_HeroTrain = 89,   //剧情触发：武将修炼

        Play_Chao,             //剧情触发：曹操官渡;僭越称帝
        Play_TargetKingdom,    //剧情触发：攻打某势力
        Play_BeautyRaise,      //剧情触发：授予城池

        Play_EmperorReturn,    //剧情触发：献帝寇城
    }

    /// <summary>
    /// The Description attributes hold the display labels and can be read through reflection;
    /// None=0 sits below the five ranked levels, Pawn=1 to God=5.
    /// </summary>
    public enum Difficulty
    {
        None = 0,
        [System.ComponentModel.Description("士兵")]
        Pawn,
        [System.ComponentModel.Description("将军")]
        General,
        [System.ComponentModel.Description("都督")]
        Marshal,
        [System.ComponentModel.Description("君主")]
        King,
        [System.ComponentModel.Description("天神")]
        God,
        Random,
    }

    //君主自治策略
    public enum DevelopmentType
    {
        /// <summary>
        /// No explicit values, so these members are 0 to 3 in declaration order.
        /// </summary>
        Farm,
        Agricultrual = Farm,
        Commerial,
        Population,
        AntiDisaster,//防灾
    }

    //多选武将
    public enum GeneralSelectMode
    {
        //单选
        Single,
        //多选
        Multiple,
        //军团调整
        ArmyAdjust,
    }

    //遴选武将方式
    public enum GeneralFilter
    {
        //所有
        All,
        //存在一个军团没有主将
        WithoutLeader,
        //受伤的
        Wounded,
        //可恩赏武将
        LoyalCanReward,
        //未修炼过
        IntelligenceCanStudy,
    }

    public enum Season
    {
        Spring = 1,
        Summer = 2,
        Fall = 3,
        Winter = 4,
    }

    //几种阵型
    public enum FightFormat
    {
        Snake = 1,   //长蛇阵 → 
        Goose = 2,   //偃月阵 ,
        Taper = 3,   //衡轭阵 (-
        Fish = 4,    //箕形阵 /
        Castle = 5,  //方正阵 口
        Bird = Taper,
        SidetWind = Fish,
    }

    //战斗状态
    public enum FightStatus
    {
        Prepare = 0,
        Pause = 1,
        Fight = 2,
        Duel = 3,//单挑
        End = 4,
    }

    //角色战斗状态
    public enum FightUnitStatus
    {
        /// <summary>
        /// Values 2 to 4 are unused, so Flee=5 through Leave=8 keep their numbers if members are
        /// added after Active.
        /// </summary>
        Active = 1,
        Flee = 5,
        Dead = 6,
        Capture = 7,
        Leave = 8
    }

    //战斗动作
    public enum FightUnitAction
    {
        Idle = 1,
        Move = 2,
        Attack = 3,
        Cast = 4,
    }

    public enum FightUnitDirection
    {
        /// <summary>
        /// Middle is 0, so it is also the default value of this type.
        /// </summary>
        Middle,
        Down,
        Left,
        Right,
        Up,
    }

    public enum FightUnitType
    {
        //均衡
        General = 1,

        //骑兵
        Cavary = 2,

        //弓箭手
        Archer = 3,

        //步兵
        Infantry = 4,
    }

    //战斗策略
    public enum FightStrategy
    {
        /// <summary>
        /// Numbers run from None=0 to Bomb=6 in declaration order.
        /// </summary>
        [System.ComponentModel.Description("无")]
        None = 0,
        [System.ComponentModel.Description("束缚")]
        Stop,   
        [System.ComponentModel.Description("单挑")]
        Challenge,
        [System.ComponentModel.Description("强弩")]
        LongBow,
        [System.ComponentModel.Description("士气向上")]
        Raise,
        [System.ComponentModel.Description("火箭")]
        FireArrow,
        [System.ComponentModel.Description("爆炎")]
        Bomb,
    }

    public enum DuelCommand
    {
        Attack = 1,
        Heavy,
        Ctritical,
        Induce,
        Flee,
        Surround,
        Item,
    }

    public enum DuelSide
    {
        None = 0,
        Left = 1,
        Right = 2
    }

    public enum FightCommand
    {
        None = 0,

        Wait = 1,
        Forward = 2,
        Surround = 3,   //集中包围
        Flee = 4,
        Strategy = 5,
        Defence = 6,    //防护
    }

    public enum FightSide
    {
        /// <summary>
        /// Declared out of numeric order, with Defender=1 and Attacker=2; 0 matches neither side.
        /// </summary>
        Attacker = 2,
        Defender = 1,
    }

    /// <summary>
    /// Flags let values combine: Weapon | Armor is 3, meaning both, and None=0 means neither, so
    /// test members with a bitwise AND or HasFlag rather than equality.
    /// </summary>
    [Flags]
    public enum EquipmentExchangeMode
    {
        None = 0,
        Weapon = 1,
        Armor = 2,
    }
}
