/*
 * Serializable starting data for one side of a battle. It holds the side, the food and gold
 * carried, action points starting at zero, and the army entries with the leader's entry first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
    [Serializable]
    public class BattleCorpsData
    {
        public BattleCorpsData(BattleSide side, int food, int gold, short leaderGeneralId, short[] otherGeneralIds)
        {
            Side = side;
            Food = food;
            Gold = gold;
            ActionPoint = 0;
            Armies = new List<BattleArmyData>();
            Armies.Add(new BattleArmyData(leaderGeneralId, true));
            //独立外传主角选择
            foreach (var id in otherGeneralIds.Where(id => id != leaderGeneralId))
            {
                Armies.Add(new BattleArmyData(id, false));
            }
        }
        public BattleSide Side { get; private set; }
        public int Food { get; set; }
        public int Gold { get; set; }
        public short ActionPoint { get; set; }
        public List<BattleArmyData> Armies { get; private set; }
        /// <summary>
        /// Returns null if no entry is flagged as leader.
        /// </summary>
        public BattleArmyData Leader
        {
            get
            {
                return Armies.FirstOrDefault(a => a.IsLeader);
            }
        }
    }
}
