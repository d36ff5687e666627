/*
 * Holds the game's current difficulty in one static field and derives from it the comparisons and
 * scaling factors that other code reads. Every property reads Current, so a change takes effect on
 * the next read. The comparisons rely on the integer order of the Difficulty values.
 */
namespace Game
{
    using Game.Logic;

    /// <summary>
    /// 游戏难度的相关属性。
    /// </summary>
    public static class GameDifficulty
    {
        /// <summary>
        /// 当前的难度。
        /// </summary>
        public static Difficulty Current
        {
            get
            {
                return _current;
            }

            set
            {
                // Random is never stored: assigning it leaves the previous difficulty in place, so
                // Current always holds a concrete level.
                if (value != Difficulty.Random)
                {
                    _current = value;
                }
            }
        }

        /// <summary>
        /// 当前难度是否低于普将。
        /// </summary>
        public static bool LowerThanGeneral
        {
            get
            {
                return Current < Difficulty.General;
            }
        }

        /// <summary>
        /// 当前难度是否低于列侯。
        /// </summary>
        public static bool LowerThanMarshal
        {
            get
            {
                return Current < Difficulty.Marshal;
            }
        }

        /// <summary>
        /// 当前难度是否高于卒长。
        /// </summary>
        public static bool HigherThanPawn
        {
            get
            {
                return Current > Difficulty.Pawn;
            }
        }

        /// <summary>
        /// 当前难度是否高于普将。
        /// </summary>
        public static bool HigherThanGeneral
        {
            get
            {
                return Current > Difficulty.General;
            }
        }

        /// <summary>
        /// 从小到大的难度倍数，用于计算AI相关属性。
        /// </summary>
        public static int RateSmallToBig
        {
            get
            {
                return (int)Current;
            }
        }

        /// <summary>
        /// 从大到小的难度倍数，用于计算玩家相关属性。
        /// </summary>
        public static int RateBigToSmall
        {
            get
            {
                // Mirror of RateSmallToBig: six minus the difficulty's integer value, so a level
                // whose value is 1 gives 5 and one whose value is 5 gives 1.
                return ((5 - (int)Current) + 1);
            }
        }

        /// <summary>
        /// 自定义难度武将属性上限。
        /// </summary>
        public static int CustomGeneralPropertyLimit
        {
            get
            {
                // Levels with value 2 or lower give 99, and each step above that removes 6; for
                // example, value 4 gives 100 - 2*6 - 1 = 87. The clamp keeps the reduction from
                // going negative.
                return (100 - (GameMath.Clamp(RateSmallToBig - 2, 0, 99999) * 6) - 1);
            }
        }

        /// <summary>
        /// 当前难度，默认为通常。
        /// </summary>
        private static Difficulty _current = Difficulty.General;
    }
}
