/*
 * Battle commands with their display labels: unit actions take values 1 to 5 and facility actions
 * 11 to 14.
 */
using System.ComponentModel;

namespace Game.Logic
{
    public enum BattleCommand
    {
        [Description("移动")]
        Move = 1,

        [Description("攻击")]
        Attack = 2,

        [Description("策略")]
        Strategy = 3,

        [Description("待机")]
        Wait = 4,

        [Description("撤退")]
        Flee = 5,

        [Description("武器店")]
        Shop = 11,

        [Description("医院")]
        Hospital = 12,

        [Description("学校")]
        School = 13,

        [Description("搜索")]
        Search = 14
    }
}
