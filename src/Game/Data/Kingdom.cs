/*
 * A kingdom row: [id, ^name^, king general id, flag index, difficulty, ambitious, ai index].
 * A kingdom founded in play takes its king's name. Its cities are those with its KingdomId;
 * the scores add up those of its cities and generals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ez.Data;

namespace Game.Data
{
    [Serializable]
    public class Kingdom : Element
    {
        public Kingdom(string[] data)
        {
            Id = short.Parse(data[0]);
            Name = data[1];
            KingGeneralId = short.Parse(data[2]);
            FlagIndex = int.Parse(data[3]);
            Difficulty = int.Parse(data[4]);
            Ambitious = int.Parse(data[5]);
            AiIndex = int.Parse(data[6]);
            Status = KingdomStatus.Running;
            Diplomacies = new List<KingdomDiplomacy>();
        }

        public Kingdom(short id, General king)
        {
            Id = id;
            Name = king.Name;
            KingGeneralId = king.Id;
            Difficulty = 3;
            Ambitious = 50;
            Status = KingdomStatus.Running;
            Diplomacies = new List<KingdomDiplomacy>();
        }

        public short KingGeneralId { get; set; }
        public int FlagIndex { get; set; }
        public int Difficulty { get; set; }
        public int Ambitious { get; set; }
        public int AiIndex { get; set; }
        public KingdomStatus Status { get; set; }
        public List<KingdomDiplomacy> Diplomacies { get; set; }

        public int ForceScore
        {
            get { return this.GetCities().Sum(c => c.ForceScore); }
        }

        public int EnemyForceScore
        {
            get { return this.GetCities().Sum(c => c.EnemyForceScore); }
        }

        public int Score
        {
            get { return this.GetCities().Sum(c => c.Population / 1000) + this.GetGenerals().Sum(g => g.Score); }
        }

        public bool HasCity(City city)
        {
            return city != null && city.KingdomId == Id;
        }
    }
}
