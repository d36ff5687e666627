/*
 * Orders the battle AI issues and the states an AI unit can be in; the command numbers are
 * declared out of numeric order.
 */
using Game.Data;

namespace Game.Logic
{
    public enum BattleAICommand
    {
        Stop = 0,
        Back = 3,
        Forward = 4,
        Defence = 1,
        Wait = 2,
        Strategy = 5,
        Flee = 6,
    }

    public enum BattleAIStatus
    {
        Stay = 1,
        March = 2,
        Charge = 3,
        Attack = 4,
        Strategy = 5,
        Flee = 6
    }
}
