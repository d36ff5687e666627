/*
 * A city row: [id, ^name^, kingdom id, leader id, population, gold, food, treasure, rule, farm,
 * commerce, anti-disaster, redif, map x, map y, battle field id, ^connected city ids^].
 * Its generals are the employed generals whose CityId is this city; the force scores add up
 * their ForceScore, and EnemyForceScore that of the neighbouring cities of other kingdoms.
 */
using System;
using System.Linq;
using Ez.Data;

namespace Game.Data
{
    [Serializable]
    public class City : Element
    {
        /// <summary>Most generals a city sends to, or defends with in, one battle.</summary>
        public const int TOP_GENERALS = 10;

        public City(string[] data)
        {
            Id = short.Parse(data[0]);
            Name = data[1];
            KingdomId = short.Parse(data[2]);
            LeaderId = short.Parse(data[3]);
            Population = int.Parse(data[4]);
            Gold = int.Parse(data[5]);
            Food = int.Parse(data[6]);
            Treasure = int.Parse(data[7]);
            Rule = int.Parse(data[8]);
            Farm = int.Parse(data[9]);
            Commerce = int.Parse(data[10]);
            AntiDisaster = int.Parse(data[11]);
            Redif = int.Parse(data[12]);
            MapPosition = new Point(int.Parse(data[13]), int.Parse(data[14]));
            BattleFieldId = short.Parse(data[15]);
            ConnectedCityIds = GameData.GetIdsByData(data[16]);
        }

        public short KingdomId { get; set; }
        public short LeaderId { get; set; }
        public int Population { get; set; }
        public int Gold { get; set; }
        public int Food { get; set; }
        public int Treasure { get; set; }
        public int Rule { get; set; }
        public int Farm { get; set; }
        public int Commerce { get; set; }
        public int AntiDisaster { get; set; }
        public int Redif { get; set; }
        public Point MapPosition { get; set; }
        public short BattleFieldId { get; set; }
        public short[] ConnectedCityIds { get; set; }

        public City[] ConnectedCities
        {
            get { return ConnectedCityIds.Select(GameData.GetCityById).Where(c => c != null).ToArray(); }
        }

        public General[] TopGenerals
        {
            get { return this.GetGenerals().OrderByDescending(g => g.ForceScore).Take(TOP_GENERALS).ToArray(); }
        }

        public int ForceScore
        {
            get { return this.GetGenerals().Sum(g => g.ForceScore); }
        }

        /// <summary>How far the city is built up: farm and commerce (to 999), anti-disaster and rule (to 99, weighted tenfold), population per hundred.</summary>
        public int DevelopmentScore
        {
            get { return Farm + Commerce + AntiDisaster * 10 + Rule * 10 + Population / 100; }
        }

        /// <summary>The strongest neighbouring city of another kingdom, or null.</summary>
        public City TopEnemyCity
        {
            get { return ConnectedCities.Where(c => c.KingdomId != 0 && c.KingdomId != KingdomId).OrderByDescending(c => c.ForceScore).FirstOrDefault(); }
        }

        public int EnemyForceScore
        {
            get { return ConnectedCities.Where(c => c.KingdomId != 0 && c.KingdomId != KingdomId).Sum(c => c.ForceScore); }
        }
    }
}
