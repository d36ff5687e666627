/*
 * Records one treaty a kingdom holds with a target kingdom: its type, the months it was signed for
 * and the months remaining. The monthly turn logic lowers LeftMonths by one and drops the entry
 * once it reaches 0.
 */
using System;
using Game.Data;
using Game.Logic;

namespace Game.Data
{
    /// <summary>
    /// 双边势力外交
    /// </summary>
    [Serializable]
    public class KingdomDiplomacy
    {
        #region Fields
        private short tagertKingdomId;
        private KingdomDiplomacyType type;
        private int signMonths;
        private int leftMonths;
        #endregion Fields

        #region Auto properties
        public short TargetKingdomId
        {
            get { return tagertKingdomId; }
            set { tagertKingdomId = value; }
        }
        public KingdomDiplomacyType Type
        {
            get { return type; }
            set { type = value; }
        }
        public int SignMonths
        {
            get { return signMonths; }
            set { signMonths = value; }
        }
        public int LeftMonths
        {
            get { return leftMonths; }
            set { leftMonths = value; }
        }
        #endregion Auto properties
    }
}
