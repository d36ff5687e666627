/*
 * A general as he stands in a battle, fight or duel: his data (General) with the buffs that
 * skills lay on him for the time of the battle. Force, Intelligence, Morality and Loyal read the
 * data plus every buff; stamina, soldiers and level go straight to the data. A buff is kept once
 * per source general, source and id: adding it again hands back the one already there. A lasting
 * buff is shared by every wrapper of the same general (a duel's or fight's wrapper as well as the
 * battle army's) until the next battle starts.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Data;

namespace Game.Logic
{
    public class GeneralWrapper
    {
        /// <summary>
        /// An army under this many soldiers counts as weak.
        /// </summary>
        public const int WEAK_ARMY = 200;

        /// <summary>
        /// Lasting buffs by general id, shared by all his wrappers; cleared when a battle starts.
        /// </summary>
        static readonly Dictionary<int, List<Buff>> _lastingBuffs = new Dictionary<int, List<Buff>>();

        readonly List<Buff> _buffs = new List<Buff>();

        public GeneralWrapper(General general)
        {
            Data = general;
        }

        public General Data { get; private set; }

        /// <summary>
        /// Shown on the field although the army is hidden (a task's opponent).
        /// </summary>
        public bool IsVisual { get; set; }

        public IEnumerable<Buff> Buffs
        {
            get
            {
                List<Buff> lasting;
                return _lastingBuffs.TryGetValue(Data.Id, out lasting) ? _buffs.Concat(lasting) : _buffs;
            }
        }

        public int Force { get { return GameMath.Clamp(Data.Force + Buffs.Sum(b => b.Force), 1, 99999); } }
        public int Intelligence { get { return GameMath.Clamp(Data.Intelligence + Buffs.Sum(b => b.Intelligence), 1, 99999); } }
        public int Morality { get { return GameMath.Clamp(Data.Morality + Buffs.Sum(b => b.Morality), 1, 99999); } }
        public int Loyal { get { return GameMath.Clamp(Data.Loyal + Buffs.Sum(b => b.Loyal), 1, 100); } }

        public int CurrentStamina
        {
            get { return Data.CurrentStamina; }
            set { Data.CurrentStamina = value; }
        }

        public int Stamina { get { return Data.Stamina; } }

        public int Army
        {
            get { return Data.Army; }
            set { Data.Army = value; }
        }

        public int Level { get { return Data.Level; } }

        /// <summary>
        /// Few soldiers left: not worth a strategy, and better off fleeing.
        /// </summary>
        public bool IsWeak()
        {
            return Army < WEAK_ARMY;
        }

        /// <summary>
        /// Less than a third of his stamina left.
        /// </summary>
        public bool IsDying()
        {
            return CurrentStamina * 3 < Stamina;
        }

        /// <summary>
        /// Stamina back to its maximum.
        /// </summary>
        public void Full()
        {
            CurrentStamina = Stamina;
        }

        /// <summary>
        /// A stay at the field hospital: stamina back to its maximum and the enemy's debuffs lifted.
        /// </summary>
        public void Restore()
        {
            Full();
            _removeBuffs(b => b.Type == BuffType.Debuff);
        }

        /// <summary>
        /// Returns the buff of this source general, source and id, adding an empty one when there
        /// is none; lasting puts a new buff where every wrapper of the general sees it.
        /// </summary>
        public Buff AddBuff(int sourceGeneralId, BuffSource source, int id, BuffType type, bool lasting)
        {
            var buff = Buffs.FirstOrDefault(b => b.SourceGeneralId == sourceGeneralId && b.Source == source && b.Id == id);
            if (buff != null) return buff;
            buff = new Buff(sourceGeneralId, source, id, type);
            if (lasting)
            {
                if (!_lastingBuffs.ContainsKey(Data.Id)) _lastingBuffs[Data.Id] = new List<Buff>();
                _lastingBuffs[Data.Id].Add(buff);
            }
            else _buffs.Add(buff);
            return buff;
        }

        public bool HasBuff(BuffSource source, int id)
        {
            return Buffs.Any(b => b.Source == source && b.Id == id);
        }

        /// <summary>
        /// Removes every buff that the general of that id laid.
        /// </summary>
        public void ClearBuffByGeneral(int sourceGeneralId)
        {
            _removeBuffs(b => b.SourceGeneralId == sourceGeneralId);
        }

        public void ClearBuffBySourceId(BuffSource source, int id)
        {
            _removeBuffs(b => b.Source == source && b.Id == id);
        }

        void _removeBuffs(System.Predicate<Buff> match)
        {
            _buffs.RemoveAll(match);
            List<Buff> lasting;
            if (_lastingBuffs.TryGetValue(Data.Id, out lasting)) lasting.RemoveAll(match);
        }

        /// <summary>
        /// Drops the lasting buffs of the battle before; a new battle starts clean.
        /// </summary>
        public static void ClearLastingBuffs()
        {
            _lastingBuffs.Clear();
        }

        /// <summary>
        /// A wrapper stands for its general: it equals the General it wraps and any other wrapper
        /// of him.
        /// </summary>
        public override bool Equals(object obj)
        {
            var wrapper = obj as GeneralWrapper;
            return ReferenceEquals(obj, Data) || (wrapper != null && wrapper.Data == Data);
        }

        public override int GetHashCode()
        {
            return Data.GetHashCode();
        }

        /// <summary>
        /// What one skill or piece of equipment adds to (or, below zero, takes from) the general.
        /// </summary>
        public class Buff
        {
            public Buff(int sourceGeneralId, BuffSource source, int id, BuffType type)
            {
                SourceGeneralId = sourceGeneralId;
                Source = source;
                Id = id;
                Type = type;
            }

            public int SourceGeneralId { get; private set; }
            public BuffSource Source { get; private set; }
            public int Id { get; private set; }
            public BuffType Type { get; private set; }
            public int Force { get; set; }
            public int Intelligence { get; set; }
            public int Morality { get; set; }
            public int Loyal { get; set; }
        }
    }
}
