/*
 * The month's events of the cities and the report of a battle's outcome. GetMonthEvents decides
 * what happens this month: taxes in months 1 and 7, harvests in months 4 and 10, a disaster of the
 * season or a riot in single cities. The cities of the AI kingdoms (and those without owner) feel
 * it at once; for the player's cities an event is returned, which Perform applies just before the
 * map shows it, writing what was gained or lost into its description.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    public static class GameEventLogic
    {
        /// <summary>Months in which gold is collected.</summary>
        static readonly int[] _goldMonths = { 1, 7 };
        /// <summary>Months in which food is harvested.</summary>
        static readonly int[] _foodMonths = { 4, 10 };

        public static void GetMonthEvents(GamePlay play, List<GameEvent> events)
        {
            var cities = GameData.GetAllCities();
            var playerCities = cities.Where(c => c.KingdomId != 0 && play.PlayerKingdom != null && c.KingdomId == play.PlayerKingdom.Id).ToArray();
            var otherCities = cities.Except(playerCities).ToArray();

            if (_goldMonths.Contains(play.Month))
            {
                _report(events, new GameEvent(GameEventType.GainGold, "征收金钱"), playerCities, otherCities);
            }
            if (_foodMonths.Contains(play.Month))
            {
                _report(events, new GameEvent(GameEventType.GainFood, "收获粮食"), playerCities, otherCities);
            }

            var disaster = _getSeasonDisaster(play.GetSeason());
            foreach (var city in cities)
            {
                GameEvent eve = null;
                if (CoreMethod.Event_OccurDisaster())
                {
                    eve = new GameEvent(disaster, _disasterNames[disaster]);
                }
                else if (city.KingdomId != 0 && CoreMethod.Event_OccurRiot(city))
                {
                    eve = new GameEvent(GameEventType.Riot, "暴动");
                }
                if (eve != null)
                {
                    eve.Reporter = city.GetLeader();
                    var mine = playerCities.Contains(city);
                    _report(events, eve, mine ? new[] { city } : new City[0], mine ? new City[0] : new[] { city });
                }
            }
        }

        /// <summary>
        /// Applies the event to the cities of others at once and returns it for the player's cities.
        /// </summary>
        static void _report(List<GameEvent> events, GameEvent eve, City[] playerCities, City[] otherCities)
        {
            eve.RelatedCities = otherCities;
            Perform(eve);
            if (playerCities.Length > 0)
            {
                eve.RelatedCities = playerCities;
                events.Add(eve);
            }
        }

        static readonly Dictionary<GameEventType, string> _disasterNames = new Dictionary<GameEventType, string>
        {
            { GameEventType.Flood, "洪灾" },
            { GameEventType.Drought, "旱灾" },
            { GameEventType.Locust, "蝗灾" },
            { GameEventType.Snow, "雪灾" },
        };

        static GameEventType _getSeasonDisaster(Season season)
        {
            switch (season)
            {
                case Season.Spring:
                    return GameEventType.Locust;
                case Season.Summer:
                    return GameEventType.Flood;
                case Season.Fall:
                    return GameEventType.Drought;
                default:
                    return GameEventType.Snow;
            }
        }

        /// <summary>
        /// Applies a month event to its cities and describes the result; other events were applied
        /// when they were made and are left as they are.
        /// </summary>
        public static void Perform(GameEvent eve)
        {
            switch (eve.Type)
            {
                case GameEventType.GainGold:
                    var gold = eve.RelatedCities.Sum(c => _gain(c, CoreMethod.Event_GainGold(c), true));
                    eve.Description = string.Format("各城征收金钱,共获得{0}两金!", GameUI.Success(gold));
                    break;
                case GameEventType.GainFood:
                    var food = eve.RelatedCities.Sum(c => _gain(c, CoreMethod.Event_GainFood(c), false));
                    eve.Description = string.Format("各城喜获丰收,共获得{0}石米!", GameUI.Success(food));
                    break;
                case GameEventType.Flood:
                case GameEventType.Drought:
                case GameEventType.Locust:
                case GameEventType.Snow:
                case GameEventType.Riot:
                    foreach (var city in eve.RelatedCities)
                    {
                        var riot = eve.Type == GameEventType.Riot;
                        int population;
                        var loss = _lose(city, riot ? (float)CoreMethod.Event_RiotLossRate() : CoreMethod.Event_DisasterLossRate(city), riot, out population);
                        eve.Description = string.Format("{0}发生{1},损失{2},人口减少{3}!", GameUI.Warning(city.Name),
                            GameUI.Danger(eve.Name), GameUI.Danger(loss.IsNothing() ? "无" : loss.ToString()), GameUI.Danger(population));
                    }
                    break;
            }
        }

        static int _gain(City city, int amount, bool gold)
        {
            var resource = gold ? new CityResource { Gold = amount } : new CityResource { Food = amount };
            city.AddResource(resource);
            return amount;
        }

        /// <summary>
        /// Takes the share of the city's gold, food, population and rule, and of the development
        /// struck: farm in a disaster, commerce in a riot. Returns the gold and food lost.
        /// </summary>
        static CityResource _lose(City city, float rate, bool riot, out int population)
        {
            var loss = new CityResource { Gold = GameMath.Int(city.Gold * rate), Food = GameMath.Int(city.Food * rate) };
            population = GameMath.Int(city.Population * rate);
            city.Gold -= loss.Gold;
            city.Food -= loss.Food;
            city.Population -= population;
            city.Rule -= GameMath.Int(city.Rule * rate);
            if (riot)
            {
                city.Commerce -= GameMath.Int(city.Commerce * rate);
            }
            else
            {
                city.Farm -= GameMath.Int(city.Farm * rate);
            }
            return loss;
        }

        /// <summary>
        /// Reports who won the battle over the target city.
        /// </summary>
        public static GameEvent GetBattleResultEvent(Battle battle)
        {
            var attacker = battle.SourceKingdom == null ? "" : battle.SourceKingdom.Name;
            var defender = battle.TargetKingdom == null ? "" : battle.TargetKingdom.Name;
            if (battle.WinSide == BattleSide.Attack)
            {
                return new GameEvent(GameEventType.AttackSuccess, "攻城成功")
                {
                    RelatedBattle = battle,
                    Description = string.Format("{0}攻陷了{1}的{2}!", GameUI.Success(attacker), GameUI.Danger(defender), GameUI.Warning(battle.TargetCity.Name))
                };
            }
            return new GameEvent(GameEventType.AttackFail, "攻城失败")
            {
                RelatedBattle = battle,
                Description = string.Format("{0}成功守住了{1},{2}无功而返!", GameUI.Success(defender), GameUI.Warning(battle.TargetCity.Name), GameUI.Danger(attacker))
            };
        }
    }
}
