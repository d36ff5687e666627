/*
 * One side of a battle, wrapping its serializable BattleCorpsData: the side, the food and gold it
 * carries, the action point pool shared by its armies, and one BattleArmy per army entry. The
 * attackers come from the battle's source city and the defenders from its target city. A corps
 * that flees or is dismissed as a whole loses the battle.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    public class BattleCorps
    {
        private List<BattleArmy> _armies;

        public BattleCorps(Battle battle, BattleCorpsData data)
        {
            Battle = battle;
            Data = data;
            RegenerateArmy();
        }

        public Battle Battle { get; private set; }
        public BattleCorpsData Data { get; private set; }

        public BattleSide Side { get { return Data.Side; } }

        public int Food
        {
            get { return Data.Food; }
            set { Data.Food = value; }
        }

        public int Gold
        {
            get { return Data.Gold; }
            set { Data.Gold = value; }
        }

        /// <summary>
        /// The pool left this turn; what is not spent carries over into the next reset.
        /// </summary>
        public short ActionPoint
        {
            get { return Data.ActionPoint; }
            set { Data.ActionPoint = value; }
        }

        /// <summary>
        /// Both sides are played by the AI unless the player takes this side or both.
        /// </summary>
        public bool IsAI
        {
            get { return Battle.PlayerSide != Side && Battle.PlayerSide != BattleSide.Both; }
        }

        public City FromCity
        {
            get { return Side == BattleSide.Defence ? Battle.TargetCity : Battle.SourceCity; }
        }

        public Kingdom Kingdom
        {
            get { return Side == BattleSide.Defence ? Battle.TargetKingdom : Battle.SourceKingdom; }
        }

        public BattleCorps OpponentCorps
        {
            get { return Battle.GetCorpsBySide(Side == BattleSide.Attack ? BattleSide.Defence : BattleSide.Attack); }
        }

        public BattleArmy[] AllArmies { get { return _armies.ToArray(); } }

        public BattleArmy[] ActiveArmies
        {
            get { return _armies.Where(a => a.Status == BattleArmyStatus.Active).ToArray(); }
        }

        public BattleArmy Leader { get { return _armies.FirstOrDefault(a => a.IsLeader); } }

        public GeneralWrapper[] Generals { get { return _armies.Select(a => a.General).ToArray(); } }

        public int TotalArmy { get { return _armies.Sum(a => a.General.Army); } }

        public int TotalActiveArmy { get { return ActiveArmies.Sum(a => a.General.Army); } }

        public BattleArmy GetArmyByGeneralId(short generalId)
        {
            return _armies.FirstOrDefault(a => a.Data.GeneralId == generalId);
        }

        /// <summary>
        /// Builds the armies again from the data's entries, after they were replaced.
        /// </summary>
        public void RegenerateArmy()
        {
            _armies = Data.Armies.Select(d => new BattleArmy(this, d)).ToList();
        }

        /// <summary>
        /// Adds a general to the corps as a new, active non-leader army; the caller places it.
        /// </summary>
        public BattleArmy Join(General general)
        {
            var data = new BattleArmyData(general.Id, false);
            Data.Armies.Add(data);
            var army = new BattleArmy(this, data);
            _armies.Add(army);
            return army;
        }

        /// <summary>
        /// The pool for a new turn: the band for the active troops plus what was left, then the
        /// corps' skills. Every army may again use its full cap.
        /// </summary>
        public void ResetActionPoint()
        {
            ActionPoint = (short)SkillLogic.ApplyBattleActionPoint(this, CoreMethod.Battle_ActionPoint(this));
            foreach (var a in _armies)
            {
                a.Data.SpentActionPoint = 0;
            }
        }

        /// <summary>
        /// One day's food for the active troops; the stock does not go below zero.
        /// </summary>
        public void CostDailyFood()
        {
            Food = System.Math.Max(0, Food - CoreMethod.Battle_DailyArmyFood(TotalActiveArmy));
        }

        /// <summary>
        /// Every army still on the field flees, to the given city or to none, and the other side
        /// wins.
        /// </summary>
        public void Flee(City city = null)
        {
            foreach (var a in ActiveArmies)
            {
                a.Flee(city);
            }
            Battle.WinSide = Side == BattleSide.Attack ? BattleSide.Defence : BattleSide.Attack;
        }

        /// <summary>
        /// Every army still on the field is dismissed, and the other side wins.
        /// </summary>
        public void Dismiss()
        {
            foreach (var a in ActiveArmies)
            {
                a.Status = BattleArmyStatus.Dismiss;
            }
            Battle.WinSide = Side == BattleSide.Attack ? BattleSide.Defence : BattleSide.Attack;
        }
    }
}
