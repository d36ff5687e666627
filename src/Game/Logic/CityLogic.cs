/*
 * Applies the city orders to the city data: development of farm, commerce, disaster protection
 * and population paid in gold, searching, recruiting generals and soldiers, trading food and
 * treasure, relief, rewards, leader appointment, moving generals and resources between cities,
 * capturing cities and generals after battle, and the attorney's monthly management. The yields
 * come from CoreMethod; this class pays the costs, keeps the values within the city caps and
 * returns what was actually gained. Most members are extensions on City, so battle code calls
 * them as city.AddResource(...) and the command code as CityLogic.AddResource(city, ...).
 */
using System;
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    public static class CityLogic
    {
        /// <summary>Caps of the developments, as the development orders check them.</summary>
        public const int MAX_FARM = 999;
        public const int MAX_COMMERCE = 999;
        public const int MAX_ANTIDISASTER = 99;
        public const int MAX_POPULATION = 99000;
        public const int MAX_RULE = 99;
        /// <summary>Cap of a city's stores.</summary>
        public const int MAX_RESOURCE = 99999;

        #region develop
        /// <summary>
        /// 开发农业: pays the fee and returns the farm points gained, within MAX_FARM.
        /// </summary>
        public static int DevelopFarm(City city, General general, int fee)
        {
            var before = city.Farm;
            city.Farm = GameMath.Clamp(city.Farm + CoreMethod.City_Farm(general, _payFee(city, fee)), 0, MAX_FARM);
            return _developed(general, city.Farm - before);
        }

        public static int DevelopCommerce(City city, General general, int fee)
        {
            var before = city.Commerce;
            city.Commerce = GameMath.Clamp(city.Commerce + CoreMethod.City_Commercial(general, _payFee(city, fee)), 0, MAX_COMMERCE);
            return _developed(general, city.Commerce - before);
        }

        public static int DevelopAntiDisaster(City city, General general, int fee)
        {
            var before = city.AntiDisaster;
            city.AntiDisaster = GameMath.Clamp(city.AntiDisaster + CoreMethod.City_AntiDisaster(general, _payFee(city, fee)), 0, MAX_ANTIDISASTER);
            return _developed(general, city.AntiDisaster - before);
        }

        public static int AddPopulation(City city, General general, int fee)
        {
            var before = city.Population;
            city.Population = GameMath.Clamp(city.Population + CoreMethod.City_AddPopulation(general, _payFee(city, fee)), 0, MAX_POPULATION);
            return _developed(general, city.Population - before);
        }

        /// <summary>
        /// Takes at most what the city holds, so the yield is worked out from the gold really spent.
        /// </summary>
        static int _payFee(City city, int fee)
        {
            var paid = GameMath.Clamp(fee, 0, city.Gold);
            city.Gold -= paid;
            return paid;
        }

        static int _developed(General general, int gain)
        {
            if (gain > 0)
            {
                general.Career.Development++;
            }
            return gain;
        }

        /// <summary>
        /// 全开发: every development at its cap, rule at its highest.
        /// </summary>
        public static void FullDevelop(this City city)
        {
            city.Farm = MAX_FARM;
            city.Commerce = MAX_COMMERCE;
            city.AntiDisaster = MAX_ANTIDISASTER;
            city.Population = MAX_POPULATION;
            city.Rule = MAX_RULE;
        }

        /// <summary>
        /// 补满: full stores, and every general of the city at full troops and stamina.
        /// </summary>
        public static void FullFill(this City city)
        {
            city.Gold = MAX_RESOURCE;
            city.Food = MAX_RESOURCE;
            foreach (var general in city.GetGenerals())
            {
                general.Army = 1000;
                general.CurrentStamina = general.Stamina;
            }
        }
        #endregion

        #region resource
        public static bool HasResource(City city, CityResource resource)
        {
            return city.Gold >= resource.Gold && city.Food >= resource.Food && city.Treasure >= resource.Treasure;
        }

        public static void AddResource(this City city, CityResource resource)
        {
            city.Gold = GameMath.Clamp(city.Gold + resource.Gold, 0, MAX_RESOURCE);
            city.Food = GameMath.Clamp(city.Food + resource.Food, 0, MAX_RESOURCE);
            city.Treasure = GameMath.Clamp(city.Treasure + resource.Treasure, 0, MAX_RESOURCE);
        }

        /// <summary>
        /// Takes the amounts away, no store going below zero; returns what was really taken.
        /// </summary>
        public static CityResource RemoveResource(City city, CityResource resource)
        {
            var taken = new CityResource
            {
                Gold = GameMath.Clamp(resource.Gold, 0, city.Gold),
                Food = GameMath.Clamp(resource.Food, 0, city.Food),
                Treasure = GameMath.Clamp(resource.Treasure, 0, city.Treasure)
            };
            city.Gold -= taken.Gold;
            city.Food -= taken.Food;
            city.Treasure -= taken.Treasure;
            return taken;
        }

        /// <summary>
        /// 运送: what the source holds of the amounts goes to the target.
        /// </summary>
        public static void MoveResource(this City city, City target, CityResource resource)
        {
            target.AddResource(RemoveResource(city, resource));
        }

        /// <summary>
        /// Spread between buying and selling: 20 percent, less one point for every 50 commerce.
        /// </summary>
        static int _marketRate(City city)
        {
            return 100 - GameMath.Clamp(20 - city.Commerce / 50, 0, 20);
        }

        /// <summary>
        /// 卖米: two food fetch one gold before the spread; returns the gold received.
        /// </summary>
        public static int SellFood(City city, int food)
        {
            var sold = GameMath.Clamp(food, 0, city.Food);
            var gold = sold / 2 * _marketRate(city) / 100;
            city.Food -= sold;
            city.Gold = GameMath.Clamp(city.Gold + gold, 0, MAX_RESOURCE);
            return gold;
        }

        /// <summary>
        /// 买米: one gold buys two food before the spread; returns the food received.
        /// </summary>
        public static int BuyFood(City city, int gold)
        {
            var paid = GameMath.Clamp(gold, 0, city.Gold);
            var food = paid * 2 * _marketRate(city) / 100;
            city.Gold -= paid;
            city.Food = GameMath.Clamp(city.Food + food, 0, MAX_RESOURCE);
            return food;
        }

        /// <summary>
        /// 卖宝: a treasure is worth 50 gold plus a tenth of the commerce; returns the gold received.
        /// </summary>
        public static int SellTreasure(City city, int treasure)
        {
            var sold = GameMath.Clamp(treasure, 0, city.Treasure);
            var gold = sold * (50 + city.Commerce / 10);
            city.Treasure -= sold;
            city.Gold = GameMath.Clamp(city.Gold + gold, 0, MAX_RESOURCE);
            return gold;
        }

        /// <summary>
        /// 开仓济民: hands the gold and food out and returns the rise in rule.
        /// </summary>
        public static int GivePeople(City city, CityResource resource)
        {
            var given = RemoveResource(city, resource);
            var leader = city.GetLeader();
            if (leader == null)
            {
                return 0;
            }
            var before = city.Rule;
            city.Rule = GameMath.Clamp(city.Rule + CoreMethod.City_AddRule(leader, given), 0, MAX_RULE);
            return city.Rule - before;
        }

        /// <summary>
        /// 赏赐: -1 when the reward holds neither gold nor treasure and the general leaves, else
        /// the loyalty gained, which never takes him past the ceiling CoreMethod.General_TopLoyal
        /// sets with his king (0 once he is there).
        /// </summary>
        public static int RewardGeneral(City city, General general, CityResource reward)
        {
            var given = RemoveResource(city, reward);
            var add = CoreMethod.General_AddLoyal(general, given);
            if (add < 0)
            {
                GeneralLogic.Dismiss(general);
                return -1;
            }
            var king = city.GetKingdom() == null ? null : city.GetKingdom().GetKing();
            var top = king == null ? 99 : CoreMethod.General_TopLoyal(general, king);
            var before = general.Loyal;
            if (before >= top)
            {
                return 0;
            }
            general.Loyal = GameMath.Min(before + add, top);
            return general.Loyal - before;
        }
        #endregion

        #region general
        /// <summary>
        /// 搜索: gold, food and treasure found go into the city at once; a general found is
        /// returned for RecruitGeneral to settle.
        /// </summary>
        public static Resource Search(City city, General general)
        {
            var result = CoreMethod.City_Search(city, general);
            var found = result as CityResource;
            if (found != null)
            {
                city.AddResource(found);
            }
            return result;
        }

        /// <summary>
        /// 招募: false when the general refuses the city's kingdom; otherwise the fee is paid and
        /// he serves in the city.
        /// </summary>
        public static bool RecruitGeneral(City city, General general, int fee)
        {
            var kingdom = city.GetKingdom();
            if (kingdom == null || !CoreMethod.General_CanRecruitByKingdom(general, kingdom))
            {
                return false;
            }
            _payFee(city, fee);
            city.GetGeneral(general);
            return true;
        }

        /// <summary>
        /// The general joins the city's kingdom in this city, loyal up to the ceiling his king sets.
        /// </summary>
        public static void GetGeneral(this City city, General general)
        {
            general.Status = GeneralStatus.Employed;
            general.MoveToCity(city);
            var kingdom = city.GetKingdom();
            var king = kingdom == null ? null : kingdom.GetKing();
            general.Loyal = king == null || king == general ? 100 : CoreMethod.General_TopLoyal(general, king);
        }

        /// <summary>
        /// 招兵: recruits up to the given soldiers into the city's reserve (Redif), as many as the
        /// gold and the free population allow; returns the gold spent.
        /// </summary>
        public static int RecruitArmy(City city, int army)
        {
            var recruited = GameMath.Min(army, CoreMethod.City_RecruitArmy(city, city.Gold));
            if (recruited <= 0)
            {
                return 0;
            }
            var fee = CoreMethod.City_RecruitFee(recruited);
            city.Gold -= fee;
            city.Redif += recruited;
            return fee;
        }

        /// <summary>
        /// 任命太守: the general moves into the city if he is elsewhere and leads it. Unless quiet,
        /// a former leader who is not the king resents it and loses loyalty.
        /// </summary>
        public static void AssignLeader(City city, General general, bool quiet)
        {
            var former = city.GetLeader();
            if (general.CityId != city.Id)
            {
                general.MoveToCity(city);
            }
            city.LeaderId = general.Id;
            if (!quiet && former != null && former != general && !former.IsKing)
            {
                former.Loyal -= GameMath.Rand(1, 5);
            }
        }

        /// <summary>
        /// The king leads where he is; otherwise the general with the best ManageScore. A city
        /// without generals has no leader.
        /// </summary>
        public static void AutoAssignLeader(this City city)
        {
            var generals = city.GetGenerals();
            var leader = generals.FirstOrDefault(g => g.IsKing) ?? generals.OrderByDescending(g => g.ManageScore).FirstOrDefault();
            city.LeaderId = leader == null ? (short)0 : leader.Id;
        }

        /// <summary>
        /// A city of a kingdom with no general left is given up, with what it holds.
        /// </summary>
        public static void TryEmpty(this City city)
        {
            if (city.KingdomId != 0 && city.GetGenerals().Length == 0)
            {
                city.KingdomId = 0;
                city.LeaderId = 0;
                city.Redif = 0;
            }
        }

        public static void MoveGeneral(this City city, City target, General general)
        {
            city.MoveGenerals(target, new[] { general });
        }

        /// <summary>
        /// 调派: a city without owner that the generals enter becomes their kingdom's; both cities
        /// get a leader again, and a city left without generals is given up.
        /// </summary>
        public static void MoveGenerals(this City city, City target, General[] generals)
        {
            if (target.KingdomId == 0)
            {
                target.KingdomId = city.KingdomId;
            }
            foreach (var general in generals)
            {
                general.MoveToCity(target);
            }
            if (target.GetLeader() == null || target.GetLeader().CityId != target.Id)
            {
                target.AutoAssignLeader();
            }
            city.TryEmpty();
        }

        /// <summary>
        /// 攻占: the city passes to the attacking kingdom. Defenders still in it are dismissed; the
        /// attacking generals still on the field move in with the corps' gold and food, and the
        /// corps leader leads the city.
        /// </summary>
        public static void CaptureCity(this City city, City target, BattleCorps corps)
        {
            var attackers = corps.AllArmies.Select(a => a.General.Data).ToArray();
            foreach (var general in target.GetGenerals().Where(g => !attackers.Contains(g)))
            {
                GeneralLogic.Dismiss(general);
            }
            target.KingdomId = city.KingdomId;
            target.LeaderId = 0;
            foreach (var army in corps.AllArmies.Where(a => a.Status == BattleArmyStatus.Active))
            {
                army.General.Data.MoveToCity(target);
            }
            target.AddResource(new CityResource { Gold = corps.Gold, Food = corps.Food });
            corps.Gold = 0;
            corps.Food = 0;
            var leader = corps.Leader;
            if (leader != null && leader.General.Data.CityId == target.Id)
            {
                target.LeaderId = leader.General.Data.Id;
            }
            else
            {
                target.AutoAssignLeader();
            }
            if (city.GetLeader() == null || city.GetLeader().CityId != city.Id)
            {
                city.AutoAssignLeader();
            }
        }

        /// <summary>
        /// 俘虏: a captured general who is not a king may go over to the city's kingdom, the less
        /// loyal the likelier; otherwise he is set free in the city, holding a grudge against it.
        /// </summary>
        public static void CaptureGeneral(this City city, General general)
        {
            var kingdom = city.GetKingdom();
            var isKing = GameData.GetAllActiveKingdoms().Any(k => k.KingGeneralId == general.Id);
            if (kingdom != null && !isKing && CoreMethod.General_CanRecruitByKingdom(general, kingdom)
                && GameMath.Rate(100 - general.Loyal, 100))
            {
                city.GetGeneral(general);
                return;
            }
            GeneralLogic.Dismiss(general);
            general.MoveToCity(city);
            if (kingdom != null)
            {
                GeneralLogic.AddRelationshipWithKingdom(general, kingdom, -1);
            }
        }
        #endregion

        #region attorney
        /// <summary>
        /// 委任: the leader spends this month on the city as the attorney directs (by default one
        /// farm and one commerce development), then cures, studies and recruits if it says so.
        /// </summary>
        public static void Attorney(City city, Attorney attorney = null)
        {
            var leader = city.GetLeader();
            if (leader == null)
            {
                return;
            }
            attorney = attorney ?? new Attorney();
            Func<City, General, int, int>[] developments = { DevelopFarm, DevelopCommerce, AddPopulation, DevelopAntiDisaster };
            int[] commands = { attorney.FarmCommand, attorney.CommercialCommand, attorney.DevelopmentCommand, attorney.AntiDisasterCommand };
            for (var i = 0; i < developments.Length; i++)
            {
                for (var n = 0; n < commands[i]; n++)
                {
                    var fee = CoreMethod.City_DevelopmentFee(leader);
                    if (city.Gold < fee)
                    {
                        break;
                    }
                    developments[i](city, leader, fee);
                }
            }
            foreach (var general in city.GetGenerals())
            {
                if (attorney.AutoCure && general.CurrentStamina < general.Stamina && city.Gold >= CoreMethod.General_CureFee())
                {
                    GeneralLogic.Cure(general, true);
                }
                if (attorney.AutoStudy && general.Intelligence < GameParams.GENERAL_CANSTUDY_INTELLIGENCE
                    && city.Gold >= CoreMethod.General_StudyFee(general))
                {
                    GeneralLogic.Study(general, true);
                }
            }
            if (attorney.AutoRecruit && CoreMethod.City_NeedArmy(city) > 0)
            {
                RecruitArmy(city, CoreMethod.City_NeedArmy(city));
            }
        }
        #endregion
    }
}
