/*
 * Holds a city governor's split of a command budget among farming, commerce, development and
 * disaster relief, plus three automation flags. Each allocation setter goes through
 * _adjustCommand, which accepts a new value only if the increase fits in LeftCommand. That keeps
 * the four allocations within TotalCommand, while the TotalCommand setter itself does no such
 * check.
 */
using System;
using Game.Logic;

namespace Game.Data
{
    [Serializable]
    public class Attorney
    {
        #region Fields
        private int _totalCommand;
        private int _farmCommand;
        private int _commercialCommand;
        private int _developmentCommand;
        private int _antiDisasterCommand;
        private bool _autoCure;
        private bool _autoStudy;
        private bool _autoRecruit;
        #endregion Fields

        /// <summary>
        /// Integer halving sets the default split. A total of 3 gives farm 1 and commerce 1,
        /// leaving 1 unassigned.
        /// </summary>
        public Attorney(int totalCommand = 3)
        {
            _totalCommand = totalCommand;

            // 默认的处理
            _farmCommand = _totalCommand / 2;
            _commercialCommand = _totalCommand / 2;
            _developmentCommand = 0;
        }

        #region Helper
        private void _adjustCommand(ref int adjustCommand, int adjustValue)
        {
            // Negative values are ignored without notice.
            if (adjustValue < 0)
            {
                return;
            }

            // With total 3, farm 1 and commerce 1, LeftCommand is 1. Farm may then go to 2 but not
            // to 3. Lowering always passes, because the difference is negative.
            if (adjustValue - adjustCommand <= LeftCommand)
            {
                adjustCommand = adjustValue;
            }
        }
        #endregion Helper

        #region Properties
        /// <summary>
        /// 总指挥数
        /// </summary>
        public int TotalCommand
        {
            get { return _totalCommand; }
            set { _totalCommand = value; }
        }

        /// <summary>
        /// 农户设定
        /// </summary>
        public int FarmCommand
        {
            get { return _farmCommand; }
            set
            {
                _adjustCommand(ref _farmCommand, value);
            }
        }

        /// <summary>
        /// 商人设定
        /// </summary>
        public int CommercialCommand
        {
            get { return _commercialCommand; }
            set
            {
                _adjustCommand(ref _commercialCommand, value);
            }
        }

        /// <summary>
        /// 提高技术设定
        /// </summary>
        public int DevelopmentCommand
        {
            get { return _developmentCommand; }
            set
            {
                _adjustCommand(ref _developmentCommand, value);
            }
        }

        public int AntiDisasterCommand
        {
            get { return _antiDisasterCommand; }
            set
            {
                _adjustCommand(ref _antiDisasterCommand, value);
            }
        }

        /// <summary>
        /// 剩余的指挥数
        /// </summary>
        public int LeftCommand
        {
            // This is clamped at 0, so if TotalCommand drops below the allocated sum, LeftCommand
            // reads 0 and only decreases are accepted.
            get { return GameMath.Clamp(TotalCommand - FarmCommand - CommercialCommand - DevelopmentCommand - AntiDisasterCommand, 0, 99999); }
        }
        public bool AutoCure
        {
            get { return _autoCure; }
            set { _autoCure = value; }
        }

        public bool AutoStudy
        {
            get { return _autoStudy; }
            set { _autoStudy = value; }
        }

        public bool AutoRecruit
        {
            get { return _autoRecruit; }
            set { _autoRecruit = value; }
        }
        #endregion Properties
    }
}
