/*
 * One general's army in a battle, wrapping its serializable BattleArmyData: place, status, the
 * action points it may still use, flight and attack permissions, and the flee city are read from
 * and written to the data, so a saved battle keeps them. The general is wrapped in a
 * GeneralWrapper for battle buffs. The AI's orders, selection marks and pending delayed strategies
 * live only for the running battle. Action points come from the corps' shared pool, and one army
 * may use at most its own cap (SkillLogic.ApplyBattleArmyMaxActionPoint) in a turn.
 */
using System;
using System.Collections.Generic;
using Game.Data;

namespace Game.Logic
{
    public class BattleArmy
    {
        private readonly Dictionary<BattleDelayStrategyType, BattleDelayStrategy> _delayStrategies =
            new Dictionary<BattleDelayStrategyType, BattleDelayStrategy>();

        public BattleArmy(BattleCorps corps, BattleArmyData data)
        {
            Corps = corps;
            Data = data;
            General = new GeneralWrapper(data.General);
            // A new army remembers the troops it starts with; a restored one keeps the saved value.
            if (data.OriginalArmy == 0)
            {
                data.OriginalArmy = General.Army;
            }
        }

        public BattleCorps Corps { get; private set; }
        public BattleArmyData Data { get; private set; }
        public GeneralWrapper General { get; private set; }

        public bool IsLeader { get { return Data.IsLeader; } }

        public Point Location
        {
            get { return Data.Location; }
            set { Data.Location = value; }
        }

        /// <summary>
        /// A change of status is passed to the skills, which end the buffs of a general leaving
        /// the field.
        /// </summary>
        public BattleArmyStatus Status
        {
            get { return Data.Status; }
            set
            {
                if (Data.Status == value) return;
                Data.Status = value;
                SkillLogic.ApplyBattleArmyStatusChange(this);
            }
        }

        public TerrainType Terrain
        {
            get { return Corps.Battle.BattleField.GetTerrainByPoint(Location); }
        }

        /// <summary>
        /// What is left of the army's own cap this turn, but never more than the corps still has.
        /// </summary>
        public int ActionPoint
        {
            get
            {
                var own = SkillLogic.ApplyBattleArmyMaxActionPoint(this) - Data.SpentActionPoint;
                return Math.Max(0, Math.Min(own, Corps.ActionPoint));
            }
        }

        public void SpendActionPoint(int point)
        {
            Data.SpentActionPoint += point;
            Corps.ActionPoint = (short)Math.Max(0, Corps.ActionPoint - point);
        }

        public bool CanFlee
        {
            get { return Data.CanFlee; }
            set { Data.CanFlee = value; }
        }

        public bool CanAttack
        {
            get { return Data.CanAttack; }
            set { Data.CanAttack = value; }
        }

        public int Priority
        {
            get { return Data.Priority; }
            set { Data.Priority = value; }
        }

        public short LastFightGeneralId
        {
            get { return Data.LastFightGeneralId; }
            set { Data.LastFightGeneralId = value; }
        }

        public int OriginalArmy { get { return Data.OriginalArmy; } }

        /// <summary>
        /// Null when the army has not fled or fled with no city to go to.
        /// </summary>
        public City FleeCity
        {
            get { return Data.FleeCityId == 0 ? null : GameData.GetCityById(Data.FleeCityId); }
        }

        public bool Selected { get; set; }

        /// <summary>
        /// Offered as a target of the attack or strategy being given.
        /// </summary>
        public bool Marked { get; set; }

        public BattleArmy TargetArmy { get; set; }
        public PathSpot Destination { get; set; }
        public BattleAICommand AICommand { get; set; }
        public BattleAIStatus AIStatus { get; set; }
        public BattleStrategy AIStrategy { get; set; }

        public void Flee(City city)
        {
            Data.FleeCityId = city == null ? (short)0 : city.Id;
            Status = BattleArmyStatus.Flee;
        }

        public void Capture()
        {
            Status = BattleArmyStatus.Captured;
        }

        public void Hide()
        {
            Status = BattleArmyStatus.Hidden;
        }

        public void SetActive()
        {
            Status = BattleArmyStatus.Active;
        }

        /// <summary>
        /// Plain armies fight best on plain, mountain armies on mountains and navies on rivers.
        /// </summary>
        public bool InAdvantageTerrain(TerrainType terrain)
        {
            switch (General.Data.ArmyType)
            {
                case ArmyType.Plain: return terrain == TerrainType.Plain;
                case ArmyType.Mountain: return terrain == TerrainType.Mounain;
                case ArmyType.Navy: return terrain == TerrainType.River;
                default: return false;
            }
        }

        /// <summary>
        /// The delayed strategy of that kind pending on this army, or null.
        /// </summary>
        public BattleDelayStrategy GetDelayStrategy(BattleDelayStrategyType type)
        {
            BattleDelayStrategy strategy;
            return _delayStrategies.TryGetValue(type, out strategy) ? strategy : null;
        }

        /// <summary>
        /// Replaces any pending delayed strategy of the same kind; null removes it.
        /// </summary>
        public void SetDelayStrategy(BattleDelayStrategyType type, BattleDelayStrategy strategy)
        {
            if (strategy == null) _delayStrategies.Remove(type);
            else _delayStrategies[type] = strategy;
        }
    }
}
