/*
 * A battle for a city, wrapping its serializable BattleData so it can be saved and restored
 * (Loaded marks one built from a save). It holds the attacking and defending corps, the player's
 * and the AI's side, the stage and turn counters (two turns make a day), the field of the target
 * city and an optional task. The source city and both kingdoms are taken when the battle is built,
 * so they still name the original owners after the city has changed hands. A battle with no
 * defending corps is one for an empty city. The winner is the side set by a corps fleeing or by
 * the caller; otherwise the side whose leader no longer stands loses, and when the days run out
 * the defence wins.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Data;

namespace Game.Logic
{
    public class Battle
    {
        /// <summary>
        /// Days a battle lasts; every fight inside the castle adds one.
        /// </summary>
        private const int MAX_DATE = 30;

        private BattleSide _winSide;
        private BattleField _battleField;

        public Battle(BattleData data, bool loaded)
        {
            Data = data;
            Loaded = loaded;
            AttackCorps = new BattleCorps(this, data.Attacker);
            DefendCorps = data.Defender == null ? null : new BattleCorps(this, data.Defender);
            SourceCity = AttackCorps.Leader.Data.General.GetCity();
            SourceKingdom = SourceCity == null ? null : SourceCity.GetKingdom();
            TargetKingdom = TargetCity.GetKingdom();
        }

        public BattleData Data { get; private set; }

        /// <summary>
        /// Restored from a save: its armies already stand where they were.
        /// </summary>
        public bool Loaded { get; private set; }

        public BattleCorps AttackCorps { get; private set; }
        public BattleCorps DefendCorps { get; private set; }

        public City SourceCity { get; private set; }
        public Kingdom SourceKingdom { get; private set; }
        public Kingdom TargetKingdom { get; private set; }
        public City TargetCity { get { return Data.TargetCity; } }

        public BattleSide PlayerSide { get { return Data.PlayerSide; } }

        /// <summary>
        /// The other side when the player takes one; Both when the AI plays both.
        /// </summary>
        public BattleSide AISide
        {
            get
            {
                switch (PlayerSide)
                {
                    case BattleSide.Attack: return BattleSide.Defence;
                    case BattleSide.Defence: return BattleSide.Attack;
                    default: return BattleSide.Both;
                }
            }
        }

        public BattleCorps PlayerCorps { get { return GetCorpsBySide(PlayerSide); } }
        public BattleCorps AICorps { get { return GetCorpsBySide(AISide); } }

        public BattleStage Stage
        {
            get { return Data.Stage; }
            set { Data.Stage = value; }
        }

        public short Turn
        {
            get { return Data.Turn; }
            set { Data.Turn = value; }
        }

        /// <summary>
        /// Days passed: an attack turn and a defence turn make one.
        /// </summary>
        public int Date { get { return Turn / 2; } }

        public short CastleFight
        {
            get { return Data.CastleFight; }
            set { Data.CastleFight = value; }
        }

        public BattleField BattleField
        {
            get { return _battleField ?? (_battleField = GameData.GetBattleFieldById(TargetCity.BattleFieldId)); }
        }

        public BattleSide WinSide
        {
            get
            {
                if (_winSide != BattleSide.None || DefendCorps == null) return _winSide;
                if (AttackCorps.Leader.Status != BattleArmyStatus.Active) return BattleSide.Defence;
                if (DefendCorps.Leader.Status != BattleArmyStatus.Active) return BattleSide.Attack;
                if (Date >= MAX_DATE + CastleFight) return BattleSide.Defence;
                return BattleSide.None;
            }
            set { _winSide = value; }
        }

        public BattleArmy[] AllArmies
        {
            get { return DefendCorps == null ? AttackCorps.AllArmies : AttackCorps.AllArmies.Concat(DefendCorps.AllArmies).ToArray(); }
        }

        public BattleArmy[] AllActiveArmies
        {
            get { return AllArmies.Where(a => a.Status == BattleArmyStatus.Active).ToArray(); }
        }

        /// <summary>
        /// The task bound to this battle, while it is still among the game's tasks.
        /// </summary>
        public GameTask BattleTask
        {
            get { return Data.TaskId == 0 ? null : GameData.GetGamePlay().Tasks.FirstOrDefault(t => t.Id == Data.TaskId); }
        }

        /// <summary>
        /// The army of the bound task's general, in either corps.
        /// </summary>
        public BattleArmy TaskArmy
        {
            get
            {
                var task = BattleTask;
                return task == null ? null : AllArmies.FirstOrDefault(a => a.Data.GeneralId == task.RelatedGeneralId);
            }
        }

        public void BindTask(GameTask task)
        {
            Data.TaskId = task.Id;
        }

        public BattleCorps GetCorpsBySide(BattleSide side)
        {
            switch (side)
            {
                case BattleSide.Attack: return AttackCorps;
                case BattleSide.Defence: return DefendCorps;
                default: return null;
            }
        }

        /// <summary>
        /// The defence stands around the castle, its leader on it. The attack stands around the
        /// plain cell farthest from the castle, or the farthest cell when the field has no plain.
        /// Hidden armies are placed later by their task.
        /// </summary>
        public void PlaceArmies()
        {
            var field = BattleField;
            var points = BattleFieldLogic.GetAllPoints().ToList();
            PlaceCorps(DefendCorps, field.CastleLocation, points);
            var start = points.OrderByDescending(p => (field.GetTerrainByPoint(p) == TerrainType.Plain ? 1000 : 0) +
                Point.Distance(p, field.CastleLocation)).First();
            PlaceCorps(AttackCorps, start, points);
        }

        /// <summary>
        /// Leader first, each army takes the free cell nearest the centre; used cells leave the list.
        /// </summary>
        private static void PlaceCorps(BattleCorps corps, Point center, List<Point> freePoints)
        {
            if (corps == null) return;
            foreach (var army in corps.ActiveArmies.OrderBy(a => a.IsLeader ? 0 : 1))
            {
                var point = freePoints.OrderBy(p => Point.Distance(p, center)).First();
                army.Location = point;
                freePoints.Remove(point);
            }
        }
    }
}
