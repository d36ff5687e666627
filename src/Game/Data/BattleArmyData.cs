/*
 * Serializable state of one army in a battle: the general's id and whether he leads the corps, his
 * cell, status, the action points he has used this turn, whether he may still flee or attack, the
 * AI priority, the city he fled to, the last general he fought and his troops at the start. The
 * general is kept as an id and looked up through GameData each time General is read.
 */
using System;

namespace Game.Data
{
    [Serializable]
    public class BattleArmyData
    {
        public BattleArmyData(short generalId, bool isLeader)
        {
            GeneralId = generalId;
            IsLeader = isLeader;
            // A new army stands active on the field's first cell until it is placed.
            Location = new Point(0, 0);
            Status = BattleArmyStatus.Active;
            CanFlee = true;
            CanAttack = true;
        }

        public short GeneralId { get; private set; }

        /// <summary>
        /// 主将
        /// </summary>
        public bool IsLeader { get; private set; }

        public Point Location { get; set; }

        public BattleArmyStatus Status { get; set; }

        /// <summary>
        /// 本回合已用的行动力
        /// </summary>
        public int SpentActionPoint { get; set; }

        public bool CanFlee { get; set; }

        public bool CanAttack { get; set; }

        /// <summary>
        /// AI选择目标时的附加优先度
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// 撤退城，0为无
        /// </summary>
        public short FleeCityId { get; set; }

        public short LastFightGeneralId { get; set; }

        /// <summary>
        /// 战役开始时的兵力
        /// </summary>
        public int OriginalArmy { get; set; }

        public General General
        {
            get
            {
                return GameData.GetGeneralById(GeneralId);
            }
        }
    }
}
