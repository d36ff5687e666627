/*
 * Runs computer-controlled kingdoms on the campaign map and chooses their orders in battles,
 * skirmishes and duels. Kingdom_Domination drives a turn: discord, a reshuffle of leaders,
 * generals, troops and stock through Kingdom_AI_Adjustment, city administration, another
 * reshuffle, then at most one attack, settled at once unless a player city is hit. In battle,
 * Battle_PrepareAICommand sets each army's command and target, then repeated
 * Battle_PerformAICommand calls drain a static queue that _Battle_StartAITurn rebuilds while
 * action points keep being spent. Skirmishes reset static flags in Fight_AIPrepare before each
 * Fight_AICommand run; duels weight their moves in Duel_Command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Game.AI
{
    public static class AIMethod
    {
        /// <summary>
        /// Armies still to act in the current AI pass, built by _Battle_StartAITurn in priority
        /// order. Battle_PerformAICommand peeks at the front and dequeues only when that army is
        /// finished, so an army that attacked, charged or cast can be handed out again on the next
        /// call.
        /// </summary>
        private static Queue<BattleArmy> _AI_BattleArmyQueue;
        /// <summary>
        /// Corps action points when the queue was last built. If a rebuild finds the same value,
        /// the whole previous pass spent nothing, so _Battle_StartAITurn ends the turn instead of
        /// cycling; Battle_PrepareAICommand sets it to 0 so the equality test cannot end the turn
        /// at its first build.
        /// </summary>
        private static int _Last_AI_ActionPoint;
        /// <summary>
        /// Set once the skirmish army turns weak while not about to win; it stays set until
        /// Fight_AIPrepare and, with the dying flag, lets the leader be ordered to flee.
        /// </summary>
        private static bool _AI_Fight_InDanger;
        /// <summary>
        /// Set the first turn the AI leader is dying; from then on it enables fleeing and the
        /// capture roll in Fight_AICommand for the rest of the skirmish.
        /// </summary>
        private static bool _AI_Fight_Leader_Dying;
        /// <summary>
        /// Turn on which the leader was first seen dying; the capture timer in Fight_AICommand
        /// counts turns from this value.
        /// </summary>
        private static int _AI_Fight_EnterDyingTurn;

        /// <summary>
        /// Pairs generals with cities as leaders. SkillLogic.AI_ApplyLeaderForKingdom is asked for
        /// one leader per threatened city (EnemyForceScore above zero), and those are handed out
        /// from the most threatened city down. Safe cities, most developed first, then get the
        /// remaining generals with the best AdminScore. Example: safe cities scored 300 and 200
        /// with free admins scored 80, 70 and 60: the 300 city gets the 80 general, the 200 city
        /// the 70 one, and the 60 one is not assigned.
        /// </summary>
        internal static void Kingdom_AssignCityLeader(Kingdom kingdom)
        {
            var cities = kingdom.GetCities().Where(c => c.EnemyForceScore > 0).OrderByDescending(c => c.EnemyForceScore)
                .ToArray();
            var leaders = SkillLogic.AI_ApplyLeaderForKingdom(kingdom, cities.Length);
            var safeCities = kingdom.GetCities().Where(c => c.EnemyForceScore == 0)
                .OrderByDescending(c => c.DevelopmentScore).ToArray();
            // Except drops the generals reserved for threatened cities, so nobody is named leader
            // of a safe city and a threatened one at once.
            var safeAdmins = kingdom.GetGenerals().Except(leaders).OrderByDescending(g => g.AdminScore).ToList();
            for (var i = 0; i < safeCities.Length; i++)
            {
                // Taking index 0 and then removing it walks the admin list in order, matching the
                // i-th most developed safe city with the i-th best administrator.
                CityLogic.AssignLeader(safeCities[i], safeAdmins[0], true);
                safeAdmins.RemoveAt(0);
            }

            foreach (var city in cities)
            {
                var leader = city.GetLeader();
                // A threatened city already led by the king keeps him. If the chosen list lacks
                // the king, its first general is moved into that city anyway, so the list still
                // shrinks by one per city; if the king is in the list, he is taken out so he is
                // not handed another city further down.
                if (leader != null && leader.IsKing)
                {
                    if (!leaders.Contains(leader))
                    {
                        GeneralLogic.MoveToCity(leaders[0], city);
                        leaders.RemoveAt(0);
                    }
                    else
                    {
                        leaders.Remove(leader);
                    }

                    continue;
                }

                // Other threatened cities take the next leader in list order; the list was
                // requested with the threatened city count, and one entry is consumed per city.
                CityLogic.AssignLeader(city, leaders[0], false);
                leaders.RemoveAt(0);
            }
        }

        /// <summary>
        /// Pools spare troops and pushes them toward the front. Every city's Redif and the whole
        /// army of every safe city's leader are zeroed into reserveArmy. Each threatened city, most
        /// threatened first, then refills its generals up to 1000 troops apiece from their own
        /// troops plus the reserve; what is left passes to the next city, and the final remainder
        /// is parked as Redif. Example: reserve 500 and two generals holding 800 and 300 give 1600,
        /// dealt as 1000 and 600.
        /// </summary>
        internal static void Kingdom_AdjustArmy(Kingdom kingdom)
        {
            var safeCities = kingdom.GetCities().Where(c => c.EnemyForceScore == 0).ToArray();
            var reserveArmy = 0;
            foreach (var city in kingdom.GetCities())
            {
                reserveArmy += city.Redif;
                city.Redif = 0;
            }

            foreach (var city in safeCities)
            {
                // Safe cities have no enemy force next to them, so their leader's troops are
                // released to the pool; Kingdom_AI_Adjustment calls Kingdom_AssignCityLeader
                // before this, which gives every safe city a leader.
                reserveArmy += city.GetLeader().Army;
                city.GetLeader().Army = 0;
            }

            var forceCities = kingdom.GetCities().Where(c => c.EnemyForceScore > 0).OrderByDescending(c =>
                c.EnemyForceScore).ToArray();
            foreach (var city in forceCities)
            {
                var generals = city.GetGenerals();
                var leftArmy = generals.Sum(g => g.Army) + reserveArmy;

                foreach (var general in generals)
                {
                    // Each general is filled to at most 1000 from the running total in listing
                    // order, and the loop stops as soon as the total reaches zero.
                    var army = GameMath.Min(1000, leftArmy);
                    general.Army = army;
                    leftArmy -= army;
                    if (leftArmy == 0)
                    {
                        break;
                    }
                }

                // The unspent remainder carries over, so later, less threatened cities only see
                // the troops the earlier ones could not place.
                reserveArmy = leftArmy;
            }

            if (forceCities.Length > 0)
            {
                // forceCities is sorted most threatened first, so whatever no general could take
                // is kept as Redif in the city under the greatest enemy pressure.
                forceCities.First().Redif = reserveArmy;
            }
            // With no threatened city the pool is kept as Redif in the main city.
            else kingdom.GetMainCity().Redif = reserveArmy;
        }

        /// <summary>
        /// Spreads generals over threatened cities in proportion to the threat each faces. A city's
        /// share is leftForce × its EnemyForceScore ÷ the kingdom's EnemyForceScore, where
        /// leftForce is the kingdom's force minus that of safe-city leaders. Pass one pools
        /// non-leaders from safe cities and the weakest surplus of overstaffed threatened cities;
        /// pass two gives the pool, strongest first, to cities below their share; pass three sends
        /// leftovers to the currently weakest threatened city. Example: leftForce 1000 with threats
        /// 300 and 100 gives shares of 750 and 250.
        /// </summary>
        internal static void Kingdom_BalanceCityGenerals(Kingdom kingdom)
        {
            var totalEnemyForceScore = kingdom.EnemyForceScore;
            var leftGenerals = new List<General>();
            var safeCities = kingdom.GetCities().Where(c => c.EnemyForceScore == 0).ToArray();
            var safeForce = safeCities.Sum(c => c.GetLeader().ForceScore);
            var leftForce = kingdom.ForceScore - safeForce;
            // Ascending threat order: in pass two the least threatened city is topped up first and
            // so gets first pick of the strongest pooled generals.
            var forceCities = kingdom.GetCities().Where(c => c.EnemyForceScore > 0).OrderBy(c => c.EnemyForceScore)
                .ToArray();
            foreach (var city in safeCities)
            {
                leftGenerals.AddRange(city.GetGenerals().Where(g => g.Id != city.LeaderId));
            }

            foreach (var city in forceCities)
            {
                // The cast makes the share a fractional value rather than a whole-number quotient,
                // so small threats still get a non-zero share.
                var cityForceScoreRate = (double)leftForce * city.EnemyForceScore / totalEnemyForceScore;
                var forceScore = city.ForceScore;
                var generals = city.GetGenerals().Where(g => g.Id != city.LeaderId).OrderBy(g => g.ForceScore)
                    .ToList();
                // Removes the weakest non-leaders while the running score stays above the share,
                // and keeps removing while 10 or more non-leaders remain whatever the share.
                // forceScore is only a local tally: nobody moves yet, the removed generals just
                // join the pool.
                while ((generals.Count > 0 && forceScore > cityForceScoreRate) || generals.Count >= 10)
                {
                    forceScore -= generals[0].ForceScore;
                    leftGenerals.Add(generals[0]);
                    generals.RemoveAt(0);
                }
            }

            // Sorted strongest first so pass two hands out the biggest generals before the small
            // ones.
            leftGenerals = leftGenerals.OrderByDescending(g => g.ForceScore).ToList();
            foreach (var city in forceCities)
            {
                // Cities already holding 10 or more generals get nothing in pass two; pass three
                // can still send them leftovers when they are the weakest.
                if (city.GetGenerals().Length >= 10)
                {
                    continue;
                }

                var cityForceScoreRate = (double)leftForce * city.EnemyForceScore / totalEnemyForceScore;
                while (city.ForceScore < cityForceScoreRate && leftGenerals.Count > 0)
                {
                    // Filling stops for this city if even a quarter of the next general's score
                    // would push it past its share. Example: share 250, city at 200, strongest
                    // pooled general 240: 200 + 60 = 260 exceeds 250, so the city gets nobody more
                    // and that general stays in the pool for the next city.
                    if (city.ForceScore + leftGenerals[0].ForceScore / 4 > cityForceScoreRate)
                    {
                        break;
                    }

                    GeneralLogic.MoveToCity(leftGenerals[0], city);
                    leftGenerals.RemoveAt(0);
                }
            }

            foreach (var general in leftGenerals)
            {
                // The target city is chosen again for every leftover general, so consecutive
                // generals can go to different cities; with no threatened city, leftovers are not
                // moved.
                var city = forceCities.OrderBy(c => c.ForceScore).FirstOrDefault();
                if (city != null)
                {
                    GeneralLogic.MoveToCity(general, city);
                }
            }
        }

        /// <summary>
        /// Moves gold, food and treasure toward threatened cities. Poor cities first sell treasure;
        /// safe cities then surrender all food and part of their gold, threatened ones everything
        /// above 2000 gold and 2000 food plus all treasure, into one pool. The pool is split among
        /// threatened cities by general count, with spare treasure (and, when no city is threatened,
        /// the whole pool) sent to the main city.
        /// Threatened cities are then topped up from the richest, trade food, receive transfers for
        /// low gold and food, and finally a free subsidy when at or below a difficulty floor.
        /// </summary>
        internal static void Kingdom_BalanceCityResource(Kingdom kingdom)
        {
            var allCities = kingdom.GetCities();
            var safeCities = allCities.Where(c => c.EnemyForceScore == 0).ToArray();
            var forceCities = allCities.Where(c => c.EnemyForceScore > 0).ToArray();
            var cityResources = new CityResource();

            // 卖黄金
            foreach (var city in allCities)
            {
                // Treasure is sold only while gold is under 500, and then all of it at once.
                if (city.Treasure > 0 && city.Gold < 500)
                {
                    CityLogic.SellTreasure(city, city.Treasure);
                }
            }

            // 领取资源
            var minapply = GameMath.Rand(100, 200);
            // minapply is drawn once and used for every safe city. A safe city gives the smaller
            // of its gold above minapply and half its gold: with minapply 150, 1000 gold gives
            // 500, 250 gives 100 and 120 gives none, while all of its food goes.
            foreach (var city in safeCities)
            {
                var apply = new CityResource()
                {
                    Gold = (city.Gold > minapply) ? GameMath.Min(city.Gold - minapply, city.Gold / 2) : 0,
                    Food = city.Food,
                };
                //最终操作
                CityLogic.RemoveResource(city, apply);
                cityResources += apply;
            }

            // Threatened cities keep 2000 gold and 2000 food as a floor; 2600 food, for example,
            // puts 600 into the pool, and treasure is taken whole to be redistributed.
            foreach (var city in forceCities)
            {
                var apply = new CityResource()
                {
                    Gold = city.Gold > 2000 ? city.Gold - 2000 : 0,
                    Food = city.Food > 2000 ? city.Food - 2000 : 0,
                    Treasure = city.Treasure
                };
                //最终操作
                CityLogic.RemoveResource(city, apply);
                cityResources += apply;
            }

            // 分配资源
            var totalGenerals = forceCities.Sum(c => c.GetGenerals().Length);
            // Each threatened city gets pool × its general count ÷ the total generals of
            // threatened cities; 900 gold split between cities with 2 and 1 generals gives 600 and
            // 300. With no threatened city the loop does not run.
            foreach (var city in forceCities)
            {
                var count = city.GetGenerals().Length;
                city.Gold += cityResources.Gold * count / totalGenerals;
                city.Food += cityResources.Food * count / totalGenerals;
                // Treasure is subtracted as it is handed out, so each later share comes from what
                // remains: with whole-number division, 10 treasure over three one-general cities
                // goes 3, then 7 × 1 ÷ 3 = 2, then 5 × 1 ÷ 3 = 1.
                var treasure = cityResources.Treasure * count / totalGenerals;
                city.Treasure += treasure;
                cityResources.Treasure -= treasure;
            }

            // Whatever treasure is left after the shares, 4 in that example, goes to the main
            // city; so do the pooled gold and food when no city is threatened.
            kingdom.GetMainCity().Treasure += cityResources.Treasure;
            if (forceCities.Length == 0)
            {
                kingdom.GetMainCity().Gold += cityResources.Gold;
                kingdom.GetMainCity().Food += cityResources.Food;
            }

            // 调剂资源
            foreach (var city in forceCities)
            {
                // A threatened city under 200 gold is topped up from whichever threatened city
                // currently holds the most, but only when that donor has more than 200; the amount
                // is drawn by Rand between the donor's gold minus 200 and a third of its gold.
                if (city.Gold < 200)
                {
                    var richest = forceCities.OrderByDescending(c => c.Gold).FirstOrDefault();
                    if (richest != null && richest.Gold > 200)
                    {
                        var add = GameMath.Rand(richest.Gold - 200, richest.Gold / 3);
                        richest.Gold -= add;
                        city.Gold += add;
                    }
                }

                // Food follows the same rescue rule as gold, with the same 200 floor on the donor.
                if (city.Food < 200)
                {
                    var richest = forceCities.OrderByDescending(c => c.Food).FirstOrDefault();
                    if (richest != null && richest.Food > 200)
                    {
                        var add = GameMath.Rand(richest.Food - 200, richest.Food / 3);
                        richest.Food -= add;
                        city.Food += add;
                    }
                }

                // A cash-poor city with more than 600 food sells between 200 and food minus 400,
                // leaving it at least 400 food; 700 food sells 200 to 300.
                if (city.Gold < 200 && city.Food > 600)
                {
                    var sellNum = GameMath.Rand(200, city.Food - 400);
                    CityLogic.SellFood(city, sellNum);
                }

                // Food above 1000 is partly sold, between 200 and the excess over 1000; 1500 food
                // sells 200 to 500.
                if (city.Food > 1000)
                {
                    var sellNum = GameMath.Rand(200, city.Food - 1000);
                    CityLogic.SellFood(city, sellNum);
                }

                // With under 400 food and over 100 gold, the value passed to BuyFood is drawn
                // between 10 and gold minus 100.
                if (city.Food < 400 && city.Gold > 100)
                {
                    var buyNum = GameMath.Rand(10, city.Gold - 100);
                    CityLogic.BuyFood(city, buyNum);
                }

                // Cities with 500 or more gold buy a further 100 to 200 when food is below one
                // month's need, per CoreMethod.Battle_MonthlyArmyFood, of the armies of their
                // TopGenerals.
                if (city.Gold >= 500)
                {
                    if (city.Food < CoreMethod.Battle_MonthlyArmyFood(city.TopGenerals.Sum(g => g.Army)))
                    {
                        var buyNum = GameMath.Rand(100, 200);
                        CityLogic.BuyFood(city, buyNum);
                    }
                }
            }

            // lowGoldCities is a deferred query, so each city's Gold < 400 test runs as the loop
            // reaches it and sees transfers already made. The donor, the richest city with more
            // than 400, is found again for each recipient; once no city has over 400 the loop
            // stops.
            var lowGoldCities = allCities.Where(c => c.Gold < 400);
            foreach (var city in lowGoldCities)
            {
                var queryCity = allCities.Where(c => c.Gold > 400).OrderByDescending(c => c.Gold).FirstOrDefault();
                if (queryCity != null)
                {
                    var add = GameMath.Rand(queryCity.Gold - 400, 200);
                    CityLogic.MoveResource(queryCity, city, new CityResource() { Gold = add });
                }
                else
                {
                    break;
                }
            }

            // Only threatened cities are topped up with food, but any city holding more than 400
            // can be the donor, safe ones included.
            var lowFoodCities = forceCities.Where(c => c.Food < 400);
            foreach (var city in lowFoodCities)
            {
                var queryCity = allCities.Where(c => c.Food > 400).OrderByDescending(c => c.Food).FirstOrDefault();
                if (queryCity != null)
                {
                    var add = GameMath.Rand(queryCity.Food - 400, 200);
                    CityLogic.MoveResource(queryCity, city, new CityResource() { Food = add });
                }
                else
                {
                    break;
                }
            }

            // 补贴
            var aiSupplyMin = 100 * GameDifficulty.RateSmallToBig;
            // The subsidy is created rather than moved from another city. The floor aiSupplyMin is
            // 100 × RateSmallToBig and the grant lies between half and all of supplyMax = 100 ×
            // (RateSmallToBig − 1): at rate 3, cities at or below 300 gold get 100 to 200 more,
            // while at rate 1 the grant is 0.
            var supplyMax = 100 * (GameDifficulty.RateSmallToBig - 1);
            foreach (var city in forceCities.Where(c => c.Gold <= aiSupplyMin))
            {
                city.Gold += GameMath.Rand(supplyMax / 2, supplyMax);
            }
            foreach (var city in forceCities.Where(c => c.Food <= aiSupplyMin))
            {
                city.Food += GameMath.Rand(supplyMax / 2, supplyMax);
            }
        }

        /// <summary>
        /// Sets each active AI army's standing order (AICommand) and target before it acts.
        /// Defending, the leader holds while others seek uncovered enemies; attacking, everyone
        /// advances; either way non-leaders turn back when enemies come near their own leader.
        /// Debuffed armies are then set to Stop, at most one army is switched to Strategy, the one
        /// JudgeStrategySuccessRate rates highest, flee checks can override any order, and the
        /// first action queue is built.
        /// </summary>
        public static void Battle_PrepareAICommand()
        {
            var battle = BattleLogic.Current;
            var aiCorps = battle.AICorps;
            var playerCorps = battle.PlayerCorps;
            var aiArmies = aiCorps.ActiveArmies;

            // 指挥
            if (aiCorps.Side == BattleSide.Defence)
            {
                foreach (var army in aiArmies)
                {
                    // As defender the leader holds with Defence and every army starts aimed at the
                    // player's leader; non-leaders are re-ordered below.
                    army.AICommand = army.IsLeader ? BattleAICommand.Defence : BattleAICommand.Wait;
                    army.TargetArmy = playerCorps.Leader;
                }

                foreach (var army in aiArmies)
                {
                    if (army.IsLeader)
                    {
                        continue;
                    }

                    army.AICommand = BattleAICommand.Forward;

                    // Non-leaders look at enemies within 32, a leader first (+9999), then by
                    // Priority plus ForceScore, and take the first whose already assigned armies
                    // total less ForceScore than its ForceScore plus Priority, so strong enemies
                    // draw several armies. Since every army was just aimed at the player leader,
                    // that leader starts out covered by the whole corps. Example: an enemy of 80
                    // with Priority 10 already covered by two armies of 50 (100 ≥ 90) is passed
                    // over.
                    var enemiesInDistance = BattleFieldLogic.GetDistanceEnemyArmies(army, 32);
                    foreach (var enemy in enemiesInDistance.OrderByDescending(e =>
                        (e.IsLeader ? 9999 : 0) + e.Priority + e.General.Data.ForceScore))
                    {
                        if (aiArmies.Where(a => a.TargetArmy == enemy).Sum(a => a.General.Data.ForceScore) <
                            enemy.General.Data.ForceScore + enemy.Priority)
                        {
                            army.TargetArmy = enemy;
                            break;
                        }
                    }
                }

                // GetDistanceEnemyArmies around the AI leader: any enemy within 12 of it turns
                // non-leaders around (Back) toward the uncovered enemy nearest that leader, with
                // the same coverage test; this runs after the forward targeting and overrides it.
                var enemiesNearLeader = BattleFieldLogic.GetDistanceEnemyArmies(aiCorps.Leader, 12);
                if (enemiesNearLeader.Length > 0)
                {
                    foreach (var army in aiArmies)
                    {
                        if (army.IsLeader)
                        {
                            continue;
                        }

                        foreach (var enemy in enemiesNearLeader.OrderBy(e => Point.Distance(aiCorps.Leader.Location, e.Location)))
                        {
                            if (aiArmies.Where(a => a.TargetArmy == enemy).Sum(a => a.General.Data.ForceScore) <
                                enemy.General.Data.ForceScore + enemy.Priority)
                            {
                                army.AICommand = BattleAICommand.Back;
                                army.TargetArmy = enemy;

                                break;
                            }
                        }
                    }
                }
            }
            else // Attack
            {
                // On the attacking side every army starts Forward with no target, which
                // GetArmyTarget turns into a march on the castle.
                foreach (var army in aiArmies)
                {
                    army.AICommand = BattleAICommand.Forward;
                    army.TargetArmy = null;
                }

                foreach (var army in aiArmies)
                {
                    if (army.IsLeader)
                    {
                        continue;
                    }

                    // Non-leaders within 10 of the castle keep no target and go on pressing the
                    // castle rather than turning on nearby armies.
                    if (Point.Distance(army.Location, battle.BattleField.CastleLocation) <= 10)
                    {
                        continue;
                    }

                    // The same coverage rule as in defence, but with a radius of 16, a larger
                    // leader bonus, and Priority left out of the threshold.
                    var enemiesInDistance = BattleFieldLogic.GetDistanceEnemyArmies(army, 16);
                    foreach (var enemy in enemiesInDistance.OrderByDescending(e =>
                        (e.IsLeader ? 99999 : 0) + e.Priority + e.General.Data.ForceScore))
                    {
                        if (aiArmies.Where(a => a.TargetArmy == enemy).Sum(a => a.General.Data.ForceScore) <
                            enemy.General.Data.ForceScore)
                        {
                            army.TargetArmy = enemy;
                            break;
                        }
                    }
                }

                // Any enemy within 10 of the attacking leader pulls every non-leader back onto the
                // enemy closest to that leader, with no coverage test, so they all converge on one
                // unit.
                var enemiesNearLeader = BattleFieldLogic.GetDistanceEnemyArmies(aiCorps.Leader, 10);
                if (enemiesNearLeader.Length > 0)
                {
                    foreach (var army in aiArmies)
                    {
                        if (army.IsLeader)
                        {
                            continue;
                        }

                        army.AICommand = BattleAICommand.Back;
                        army.TargetArmy = enemiesNearLeader.OrderBy(e =>
                            Point.Distance(aiCorps.Leader.Location, e.Location)).First();
                    }
                }
            }


            foreach (var army in aiArmies)
            {
                // An army with a debuff whose Stop flag is set is ordered to Stop, which also
                // keeps it out of the strategy choice below.
                var delayStrategy = army.GetDelayStrategy(BattleDelayStrategyType.Debuff);
                if (delayStrategy != null && delayStrategy.Stop)
                {
                    army.AICommand = BattleAICommand.Stop;
                }
            }

            // 执行战法
            BattleArmy armyToDoStrategy = null;
            var bestStrategyRate = 0;
            // True only when no army is Forward or Back; JudgeStrategySuccessRate then lowers the
            // required success rate to zero.
            var forceStrategyAvailable = aiArmies.Count(a => a.AICommand == BattleAICommand.Forward || a.AICommand == BattleAICommand.Back) == 0;
            foreach (var army in aiArmies.Where(a => a.AICommand != BattleAICommand.Stop))
            {
                // Evaluating an army writes AIStrategy and TargetArmy on it whenever it finds a
                // usable option, so those values can change here even for armies that are not
                // chosen. Only a strictly higher rate replaces the pick, so ties go to the earlier
                // army.
                var rate = JudgeStrategySuccessRate(army, forceStrategyAvailable);
                if (rate > bestStrategyRate)
                {
                    armyToDoStrategy = army;
                    bestStrategyRate = rate;
                }
            }

            if (armyToDoStrategy != null)
            {
                armyToDoStrategy.AICommand = BattleAICommand.Strategy;
                Debug.Log($"{armyToDoStrategy.General.Data.Name}准备释放 {armyToDoStrategy.AIStrategy.GetDescription()}");
            }

            foreach (var army in aiArmies)
            {
                // Runs last so a flee order takes precedence over anything set above, Strategy
                // included.
                CheckArmyFlee(army);
            }

            // Zeroing means the equality test in _Battle_StartAITurn cannot match on the first
            // build of the turn.
            _Last_AI_ActionPoint = 0;
            _Battle_StartAITurn();
        }

        /// <summary>
        /// Picks the best strategy and target for an army and returns that choice's success rate,
        /// or 0 if nothing qualifies. Every strategy the general has except Ambush, highest enum
        /// value first, is tried on each enemy within cast range, weakest first. A pairing must be
        /// affordable, usable, not aimed at a weak general, not repeat a debuff already on the
        /// target, and cause more than 10 in total reductions. Its priority is the success rate
        /// plus a random per-strategy bonus; the highest priority whose rate beats the minimum wins
        /// and is written onto the army.
        /// </summary>
        private static int JudgeStrategySuccessRate(BattleArmy army, bool force = false)
        {
            var bestStrategyRate = 0;
            var bestRate = 0;
            var armyStrategies = CoreMethod.Battle_GetStrategiesByGeneral(army.General)
                .Where(s => s != BattleStrategy.Ambush).OrderByDescending(s => s);
            var targetableArmies = BattleFieldLogic.GetDistanceEnemyArmies(army,
                    CoreMethod.Battle_GetStrategyCastRange(army))
                .OrderBy(a => a.General.Data.ForceScore);
            foreach (var strategy in armyStrategies)
            {
                var cost = CoreMethod.Battle_GetStrategyCost(army, strategy);
                if (army.ActionPoint < cost)
                {
                    continue;
                }

                // Hit is left to generals with Force of 70 or more.
                if (army.General.Force < 70 && strategy == BattleStrategy.Hit)
                {
                    continue;
                }

                foreach (var target in targetableArmies)
                {
                    if (!BattleStrategyLogic.CheckStrategyUsable(army, target, strategy))
                    {
                        continue;
                    }

                    if (target.General.IsWeak())
                    // 不对弱将释放战法
                    {
                        continue;
                    }

                    // FireArrow is considered only against a corps CoreMethod reports as short of
                    // food, and further down only when that corps holds 500 food or less.
                    if (strategy == BattleStrategy.FireArrow && !CoreMethod.Battle_ShortOfFood(target.Corps))
                    {
                        continue;
                    }

                    var delayStrategy = target.GetDelayStrategy(BattleDelayStrategyType.Debuff);
                    if (delayStrategy != null && delayStrategy.Strategy == strategy)
                    {
                        continue;
                    }

                    var damage = BattleStrategyLogic.CalculateStrategyDamage(army, target, strategy);
                    // Pairings whose army, food and stamina reductions add up to 10 or less are
                    // not worth a strategy.
                    if (damage.Sum(s => s.ArmyReduce + s.FoodReduce + s.StaminaReduce) <= 10)
                    {
                        continue;
                    }

                    if (strategy == BattleStrategy.FireArrow && target.Corps.Food > 500)
                    {
                        continue;
                    }

                    var strategyRate = CoreMethod.Battle_StrategySuccessRate(army, target, strategy);
                    var strategyPriority = strategyRate;

                    // 优先使用军计与内计
                    if (strategy == BattleStrategy.Voodoo)
                    {
                        // The bonuses reorder close rates: Voodoo at 40% with its 25–30 bonus
                        // scores 65–70, ahead of Befriend at 60% with its 1–5 (61–65).
                        strategyPriority += GameMath.Rand(25, 30);
                    }

                    if (strategy == BattleStrategy.Flame)
                    {
                        strategyPriority += GameMath.Rand(20, 25);
                    }

                    if (strategy == BattleStrategy.Flood)
                    {
                        strategyPriority += GameMath.Rand(15, 20);
                    }

                    if (strategy == BattleStrategy.Chain)
                    {
                        strategyPriority += GameMath.Rand(10, 15);
                    }

                    if (strategy == BattleStrategy.False)
                    {
                        strategyPriority += GameMath.Rand(5, 10);
                        // When SkillLogic.AdaptSkill reports skill 64 for the caster, False gains
                        // another 50, more than the largest bonus any other strategy gets here.
                        if (SkillLogic.AdaptSkill(army.General.Data, 64))
                        {
                            strategyPriority += 50;
                        }
                    }

                    if (strategy == BattleStrategy.Befriend)
                    {
                        strategyPriority += GameMath.Rand(1, 5);
                    }

                    // With force set the threshold is 0, so any positive rate can win; otherwise
                    // CalculateMinStrategyRate weighs both generals.
                    var minRate = force ? 0 : CalculateMinStrategyRate(army, target, true);

                    // The rate must clear the threshold, but the ranking is by priority; the value
                    // returned is the rate of the pick, not its priority.
                    if (strategyRate > minRate && strategyPriority > bestStrategyRate)
                    {
                        army.AIStrategy = strategy;
                        army.TargetArmy = target;
                        bestStrategyRate = strategyPriority;
                        bestRate = strategyRate;
                    }
                }
            }

            return bestRate;
        }

        /// <summary>
        /// Orders a weak or dying general's army to flee when it can flee. Any non-leader flees,
        /// and so does a leader whose corps has fewer than 1000 active troops; a leader of a larger
        /// corps flees only when the enemies within 6 have more combined ForceScore than he does. A
        /// Flee already set is never cleared here.
        /// </summary>
        private static void CheckArmyFlee(BattleArmy army)
        {
            // 可以撤退的不弱的武将
            if (army.General.IsWeak() ||
                army.General.IsDying())
            {
                if (army.CanFlee)
                {
                    if (!army.IsLeader || army.Corps.TotalActiveArmy < 1000)
                    {
                        army.AICommand = BattleAICommand.Flee;
                    }
                    else
                    {
                        var nearbyEnemies = BattleFieldLogic.GetDistanceEnemyArmies(army, 6);
                        if (nearbyEnemies.Sum(e => e.General.Data.ForceScore) > army.General.Data.ForceScore)
                        {
                            army.AICommand = BattleAICommand.Flee;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides how an army next to an enemy unit on castle terrain acts, and returns whether it
        /// should stay at the front of the queue. With TurnKill available against a defender who is
        /// not weak, it casts when more than 20 Force weaker, or up to 20 weaker with at least 30%
        /// success, or when the rate meets CalculateMinStrategyRate; if points are short it returns
        /// false to wait. Otherwise, with 2 or more action points, it attacks and returns true.
        /// Example: Force 60 against 85 gives a gap of −25, so TurnKill is chosen without a rate
        /// check.
        /// </summary>
        private static bool ThinkCastleFight(BattleArmy attacker, BattleArmy defender)
        {
            var kingStrategyCost = CoreMethod.Battle_GetStrategyCost(attacker, BattleStrategy.TurnKill);
            var hasKingStrategy = CoreMethod.Battle_GetStrategiesByGeneral(attacker.General)
                .Contains(BattleStrategy.TurnKill); //是否有混乱突击
            var kingStrategyRate = CoreMethod.Battle_StrategySuccessRate(attacker, defender, BattleStrategy.TurnKill);
            var forceGap = attacker.General.Force - defender.General.Force;
            var actionPoint = attacker.ActionPoint;
            if (hasKingStrategy && !defender.General.IsWeak()) // 如果敌方不弱且可以释放混乱突击
            {
                if ((forceGap < -20) ||
                      (forceGap <= 0 && forceGap >= -20 && kingStrategyRate >= 30) ||
                      (kingStrategyRate >= CalculateMinStrategyRate(attacker, defender, false)))

                {
                    if (actionPoint >= kingStrategyCost)
                    {
                        attacker.AIStatus = BattleAIStatus.Strategy;
                        attacker.AIStrategy = BattleStrategy.TurnKill;
                        attacker.TargetArmy = defender;
                        // At exactly 30% the status is still Strategy but false comes back, so the
                        // army is returned for this cast and removed from the queue afterwards.
                        return kingStrategyRate > 30;
                    }
                    else
                    {
                        //be waiting next turn
                        return false;
                    }
                }
            }
            if (actionPoint >= 2)
            {
                attacker.AIStatus = BattleAIStatus.Attack;
                attacker.TargetArmy = defender;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hands out the next AI action: it takes the army at the front of the queue, sets its
        /// AIStatus, plus target or destination, and returns it for the battle code to carry out.
        /// Flee, Wait, inactive and finished armies are dequeued; an army that attacks, charges or
        /// keeps casting stays at the front, so the next call sees it again. An empty queue or
        /// spent points trigger a rebuild through _Battle_StartAITurn, and null means the AI turn
        /// has ended.
        /// </summary>
        public static BattleArmy Battle_PerformAICommand()
        {
            var playerCorps = BattleLogic.Current.PlayerCorps;
            var aiCorps = BattleLogic.Current.AICorps;
            if (_AI_BattleArmyQueue.Count > 0 && aiCorps.ActionPoint > 0)
            {
                var battleArmy = _AI_BattleArmyQueue.Peek();
                // Stay is the result unless a branch below chooses something else.
                battleArmy.AIStatus = BattleAIStatus.Stay;
                BattleLogic.SelectBattleArmy(battleArmy);
                // Armies no longer active are removed and returned with Stay without any further
                // decision.
                if (battleArmy.Status != BattleArmyStatus.Active)
                {
                    _AI_BattleArmyQueue.Dequeue();
                    return battleArmy;
                }

                CheckArmyFlee(battleArmy);

                if (battleArmy.AICommand == BattleAICommand.Flee)
                {
                    battleArmy.AIStatus = BattleAIStatus.Flee;
                    _AI_BattleArmyQueue.Dequeue();
                    return battleArmy;
                }
                else if (battleArmy.AICommand == BattleAICommand.Wait)
                {
                    _AI_BattleArmyQueue.Dequeue();
                    return battleArmy;
                }
                else if (battleArmy.AICommand == BattleAICommand.Defence ||
                         battleArmy.AICommand == BattleAICommand.Strategy)
                {
                    //继续执行之前的策略，之后再考虑艹别人
                    var aroundEnemies = BattleFieldLogic.GetAroundEnemyArmies(battleArmy);
                    // Holding or casting armies still answer an adjacent enemy that can attack:
                    // when it carries TurnKill with at least 30% against this army while this army
                    // is 20 or more Force stronger, or when the gap is under 20, this army is not
                    // weak and the enemy is. The army is then returned with Attack and left at the
                    // front of the queue.
                    foreach (var aroundEnemy in aroundEnemies)
                    {
                        if (aroundEnemy.CanAttack) // 有机会进攻进攻
                        {
                            if ((CoreMethod.Battle_GetStrategiesByGeneral(aroundEnemy.General).Contains(BattleStrategy.TurnKill)   //混乱 
                                    && CoreMethod.Battle_StrategySuccessRate(aroundEnemy, battleArmy, BattleStrategy.TurnKill) >= 30 //混乱突击成功率大于等于30
                                    && battleArmy.General.Force - aroundEnemy.General.Force >= 20) //自身武力高出敌方20以上
                                || (
                                    battleArmy.General.Force - aroundEnemy.General.Force < 20 && //自身武将与敌人武力相差不到20
                                    !battleArmy.General.IsWeak() && aroundEnemy.General.IsWeak()) //自己部队武将不是弱将，对方武将是
                                )
                            {
                                battleArmy.AIStatus = BattleAIStatus.Attack;
                                battleArmy.TargetArmy = aroundEnemy;
                                return battleArmy;
                            }
                        }
                    }
                }

                if (battleArmy.AICommand == BattleAICommand.Strategy)
                {
                    // Re-evaluated with a zero threshold. If anything is castable the army is
                    // returned with Strategy and dequeued on GameMath.Rate((100 − rate) × 50 ÷
                    // Intelligence, 100): rate 60 and Intelligence 80 give 25, so a clever caster
                    // with a good rate usually stays at the front to cast again. With nothing
                    // castable it falls through and, as Strategy is no movement command, is
                    // dequeued at the end.
                    var rate = JudgeStrategySuccessRate(battleArmy, true);
                    if (rate > 0)
                    {
                        battleArmy.AIStatus = BattleAIStatus.Strategy;
                        if (GameMath.Rate((100 - rate) * 50 / battleArmy.General.Intelligence, 100))
                        {
                            _AI_BattleArmyQueue.Dequeue();
                        }

                        return battleArmy;
                    }
                }

                if (battleArmy.AICommand == BattleAICommand.Forward || battleArmy.AICommand == BattleAICommand.Wait ||
                    battleArmy.AICommand == BattleAICommand.Back)
                {
                    var aroundEnemies = BattleFieldLogic.GetAroundEnemyArmies(battleArmy);
                    // An adjacent unit on castle terrain outranks every other adjacent enemy;
                    // ThinkCastleFight decides, and a false result drops the army from the queue
                    // until the next rebuild.
                    var aroundCastle = aroundEnemies.Where(a => a.Terrain == TerrainType.Castle).FirstOrDefault();
                    if (aroundCastle != null)
                    {
                        var castleFighting = ThinkCastleFight(battleArmy, aroundCastle);
                        if (!castleFighting)
                        {
                            //be waiting next turn
                            _AI_BattleArmyQueue.Dequeue();
                        }

                        return battleArmy;
                    }
                    else if (aroundEnemies.Length > 0 && battleArmy.ActionPoint >= 2)
                    {
                        battleArmy.AIStatus = BattleAIStatus.Attack;
                        battleArmy.TargetArmy = aroundEnemies.OrderBy(a =>
                            (a.IsLeader ? -9999 : 0) - a.Priority + a.General.Data.ForceScore).First();
                        return battleArmy;
                    }

                    // Looks for a charge: among reachable spots, the one whose neighbouring
                    // enemies able to attack score highest wins, provided it is closer than
                    // CalculateAttackRange. A unit scores 10000 if a leader, plus Priority, four
                    // times ScoreProperty of Intelligence and ScoreProperty of Force.
                    var pathSpots =
                        BattleFieldLogic.FindPathForRange(battleArmy, true,
                            BattleFieldLogic.FindPathOption.NeverIgnoreArmy);
                    var enemies = playerCorps.ActiveArmies;
                    var mustAttackEnemies = new BattleArmy[0];
                    var range = CalculateAttackRange(battleArmy);
                    foreach (var spot in pathSpots)
                    {
                        // Spots that would leave 2 or fewer points after moving are skipped, so
                        // the army still has points when it arrives.
                        if (battleArmy.ActionPoint - spot.Cost <= 2)
                        {
                            continue;
                        }

                        var battleArmiesOnSpotAround = enemies.Where(e =>
                                 Point.Distance(spot.SpotPoint, e.Location) == 1 && e.CanAttack)
                        .ToArray();
                        if (battleArmiesOnSpotAround.Length == 0)
                            continue;
                        var force =
                            battleArmiesOnSpotAround.Sum(a =>
                                (a.IsLeader ? 10000 : 0) +
                                a.Priority +
                                GameMath.ScoreProperty(a.General.Intelligence) * 4 +
                                GameMath.ScoreProperty(a.General.Force));
                        var forceOld =
                            mustAttackEnemies.Sum(a =>
                                (a.IsLeader ? 10000 : 0) +
                                a.Priority +
                                GameMath.ScoreProperty(a.General.Intelligence) * 4 +
                                GameMath.ScoreProperty(a.General.Force));
                        // Only a strictly higher score replaces the current best, so ties keep the
                        // spot found first; Destination is updated each time a better spot is
                        // found.
                        if (battleArmiesOnSpotAround.Length > 0 && force > forceOld && Point.Distance(spot.SpotPoint, battleArmy.Location) < range)
                        {
                            mustAttackEnemies = battleArmiesOnSpotAround;
                            battleArmy.Destination = spot;
                        }
                    }

                    if (mustAttackEnemies.Length > 0)
                    {
                        // Returned with Charge and kept at the front, so after moving the next
                        // call can have it attack a neighbour.
                        battleArmy.AIStatus = BattleAIStatus.Charge;
                        return battleArmy;
                    }
                }

                if (battleArmy.AICommand == BattleAICommand.Forward || battleArmy.AICommand == BattleAICommand.Back)
                {
                    // Movement for Forward and Back: GetArmyTarget gives the point and
                    // CalculateMove chooses Stay, March or Charge. A path spot is accepted only if
                    // it ends closer to the point than the army now is, or Point.Line holds
                    // between the army and the point; otherwise the army keeps Stay.
                    var point = GetArmyTarget(battleArmy);
                    var currentDistance = Point.Distance(battleArmy.Location, point);

                    var nextMove = CalculateMove(battleArmy, point);
                    battleArmy.AIStatus = BattleAIStatus.Stay;

                    if (nextMove == BattleAIStatus.March || nextMove == BattleAIStatus.Charge)
                    {
                        var pathSpot = FindPathForTarget(battleArmy, point);
                        if (pathSpot != null)
                        {
                            if (Point.Distance(point, pathSpot.SpotPoint) < currentDistance || Point.Line(battleArmy.Location, point))
                            {
                                battleArmy.Destination = pathSpot;
                                battleArmy.AIStatus = BattleAIStatus.March;
                            }
                        }

                        // A Charge result keeps the army queued whether or not a spot was
                        // accepted; March and Stay fall through and are dequeued.
                        if (nextMove == BattleAIStatus.Charge)
                        {
                            return battleArmy;
                        }
                    }
                }

                _AI_BattleArmyQueue.Dequeue();
                return battleArmy;
            }

            // With the queue empty or the corps out of points, a successful rebuild restarts the
            // choice; a failed one has already ended the turn inside _Battle_StartAITurn.
            if (_Battle_StartAITurn())
            {
                return Battle_PerformAICommand();
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the action queue or ends the AI turn. The turn ends when the corps has no
        /// points or its points equal the value at the last build, meaning a whole pass spent
        /// nothing. Armies are ordered by AICommand value × 10000 plus MilitaryScore, highest
        /// first, so the command dominates and MilitaryScore breaks ties within it; on the
        /// attacking side the leader's key is 0, placing it behind every army with a positive key.
        /// </summary>
        private static bool _Battle_StartAITurn()
        {
            var aiCorps = BattleLogic.Current.AICorps;
            if (aiCorps.ActionPoint <= 0 || aiCorps.ActionPoint == _Last_AI_ActionPoint)
            {
                BattleLogic.EndTurn();
                return false;
            }

            var order = aiCorps.ActiveArmies.OrderByDescending(a =>
                (a.IsLeader && aiCorps.Side == BattleSide.Attack) ? 0 : 
                (int)a.AICommand * 10000 + a.General.Data.MilitaryScore).ToArray();
            _AI_BattleArmyQueue = new Queue<BattleArmy>(order);
            _Last_AI_ActionPoint = aiCorps.ActionPoint;
            return true;
        }

        /// <summary>
        /// Minimum success rate a caster requires before choosing a strategy. The base is 50 for a
        /// military general and 30 otherwise. When the force gap counts and the receiver is
        /// stronger by 40 or more it becomes 10; by 20 to 39 it becomes 20 if the caster has at
        /// most 400 troops more than the receiver; by 1 to 19 the gap is subtracted. A draw from
        /// Rand(0, Intelligence) ÷ 10 is then subtracted, never going below 0. Example:
        /// non-military caster, Force 60 and Intelligence 80, against Force 70: 30 − 10 = 20, minus
        /// 0 to 8, gives 12 to 20.
        /// </summary>
        private static int CalculateMinStrategyRate(BattleArmy caster, BattleArmy receiver, bool considerForceGap)
        {
            var downValue = GameMath.Rand(0, caster.General.Intelligence) / 10;
            var baseValue = caster.General.Data.IsMilitary ? 50 : 30;
            if (receiver != null && considerForceGap)
            {
                var forceGap = receiver.General.Force - caster.General.Force;

                if (forceGap >= 40) // 武力大于对方40  
                {
                    baseValue = 10;
                }
                else if (forceGap >= 20 && caster.General.Army <= receiver.General.Army + 400) //武力大于对方 20~40
                {
                    baseValue = 20;
                }
                else if (forceGap > 0 && forceGap < 20) //金手指 
                {
                    baseValue -= forceGap;
                }
            }

            return GameMath.Clamp(baseValue - downValue, 0, 99999);
        }

        /// <summary>
        /// How far, in straight distance, an army will reach for a charge spot: Force ÷ 10 plus a
        /// draw from Rand(−1, bonus), clamped between 6 and a cap. The bonus is 1, 2 from
        /// Intelligence 80 or 3 from 90; the cap is (RateSmallToBig − 1) × 3 + 9, or the strategy
        /// cast range at Intelligence 90 or more. Example: Force 85, Intelligence 82 and rate 2
        /// give 8 plus a draw from Rand(−1, 2), clamped to 6..12.
        /// </summary>
        private static int CalculateAttackRange(BattleArmy army)
        {
            var rangeRandRate = 1; //目标距离
            var maxRange = (GameDifficulty.RateSmallToBig - 1) * 3 + 9;
            if (army.General.Intelligence >= 90)
            {
                rangeRandRate = 3;
                maxRange = CoreMethod.Battle_GetStrategyCastRange(army);
            }
            else if (army.General.Intelligence >= 80)
            {
                rangeRandRate = 2;
            }

            return GameMath.Clamp(army.General.Force / 10 + GameMath.Rand(-1, rangeRandRate), 6, maxRange);
        }

        /// <summary>
        /// Chooses Stay, March or Charge toward a point from the army's place in its corps;
        /// distanceGap is how far it lies behind the corps member nearest the point. A leader with
        /// company stays unless it is the farthest, then stays within 2 or 3 of the front and
        /// charges otherwise; a lone leader charges. A non-military non-leader stays within 1 or 2
        /// of the front while military non-leaders live. Other armies 9 or more away may charge,
        /// and everything else marches.
        /// </summary>
        private static BattleAIStatus CalculateMove(BattleArmy army, Point target)
        {
            var active_armies = army.Corps.ActiveArmies;
            var nextMove = BattleAIStatus.March;
            var distance = Point.Distance(army.Location, target);
            var minDistance = active_armies.Min(a => Point.Distance(a.Location, target));
            var maxDistance = active_armies.Max(a => Point.Distance(a.Location, target));
            var distanceGap = distance - minDistance;
            var general = army.General;
            var alive_armies = active_armies.Length;
            var alive_foot_soldiers = active_armies.Count(a => !a.IsLeader && a.General.Data.IsMilitary);

            if (army.IsLeader)
            {
                if (alive_armies > 1 && distance < maxDistance)
                {
                    nextMove = BattleAIStatus.Stay;
                }
                else
                {
                    nextMove = (alive_armies > 1 && distanceGap <= GameMath.Rand(2, 3))
                        ? BattleAIStatus.Stay
                        : BattleAIStatus.Charge;
                }
            }
            else if (!general.Data.IsMilitary && alive_foot_soldiers > 0 && distanceGap <= GameMath.Rand(1, 2))
            {
                nextMove = BattleAIStatus.Stay;
            }
            else if (distance >= 9)
            {
                var max = GameMath.Max(general.Intelligence, general.Force);
                var chargeRate = GameMath.Rand(max * max / 2, max * max);
                // Charge odds grow with the square of the better of Intelligence and Force: at
                // 100, chargeRate is drawn from 5000 to 10000 and passed to GameMath.Rate against
                // 20000; at 60 the range is 1800 to 3600.
                if (GameMath.Rate(chargeRate, 20000))
                {
                    nextMove = BattleAIStatus.Charge;
                }
            }

            return nextMove;
        }

        /// <summary>
        /// With no target army the point is the castle; otherwise it is the cell beside the target
        /// nearest this corps' own leader, so armies close in from their leader's side, falling
        /// back to the target's own cell if no neighbour cell is returned.
        /// </summary>
        private static Point GetArmyTarget(BattleArmy army)
        {
            if (army.TargetArmy == null)
            {
                return army.Corps.Battle.BattleField.CastleLocation;
            }

            var myLeaderLocation = army.Corps.Leader.Location;
            var aroundTargetLocation = BattleFieldLogic.GetRangePoints(army.TargetArmy.Location, 1)
                .OrderBy(l => Point.Distance(l, myLeaderLocation));
            return aroundTargetLocation.Count() > 0 ? aroundTargetLocation.First() : army.TargetArmy.Location;
        }

        /// <summary>
        /// Picks the next path spot toward a point. Among reachable spots that GetForwardPoints
        /// lists between army and point, it takes the lowest cost plus random jitter plus terrain
        /// danger; the jitter reaches ±(10 − Intelligence ÷ 10), so Intelligence 45 gives ±6 and
        /// 100 none. If no such spot is reachable, it takes the reachable spot nearest the point
        /// among those closer than the army (cost breaks ties through distance × 1000), walks its
        /// ParentPathSpot chain back and returns the spot whose parent is the chain's root, the
        /// first step of that route.
        /// </summary>
        private static PathSpot FindPathForTarget(BattleArmy battleArmy, Point target)
        {
            PathSpot bestPoint = null;
            var spots = BattleFieldLogic.FindPathForRange(battleArmy, false,
                BattleFieldLogic.FindPathOption.NeverIgnoreArmy);
            var forwardPoints = BattleFieldLogic.GetForwardPoints(battleArmy.Location, target);
            var field = battleArmy.Corps.Battle.BattleField;
            var disorderRate = GameMath.Clamp(10 - battleArmy.General.Intelligence / 10, 0, 99999);
            bestPoint = spots.Where(p => forwardPoints.Contains(p.SpotPoint)).OrderBy(p =>
                p.Cost + GameMath.Rand(-disorderRate, disorderRate) +
                GetTerrainDangerValue(field.GetTerrainByPoint(p.SpotPoint))).FirstOrDefault();

            if (bestPoint == null)
            {
                for (var p =
                    spots.Where(s => Point.Distance(s.SpotPoint, target) < Point.Distance(battleArmy.Location, target))
                        .OrderBy(s => Point.Distance(s.SpotPoint, target) * 1000 + s.Cost).FirstOrDefault();
                    p != null && p.ParentPathSpot != null;
                    p = p.ParentPathSpot)
                {
                    bestPoint = p;
                }
            }

            return bestPoint;
        }

        /// <summary>
        /// Extra ordering cost per terrain in FindPathForTarget: river 3, forest 2, mountain 1,
        /// every other terrain 0.
        /// </summary>
        private static int GetTerrainDangerValue(TerrainType terrain)
        {
            var danger = 0;
            switch (terrain)
            {
                case TerrainType.Forest:
                    danger = 2;
                    break;

                case TerrainType.Mounain:
                    danger = 1;
                    break;

                case TerrainType.River:
                    danger = 3;
                    break;
            }

            return danger;
        }

        /// <summary>
        /// Recruits for one city when CoreMethod.City_NeedArmy reports a need. A city whose
        /// ForceScore is below its EnemyForceScore offers all its gold, otherwise it keeps 200
        /// back; the figure passed to RecruitArmy is CoreMethod.City_RecruitArmy for that offer
        /// plus 100, capped at the need. Returns whether RecruitArmy reported a result above zero.
        /// </summary>
        internal static bool City_RecruitArmyCity(City city)
        {
            var recruited = false;
            var needArmy = CoreMethod.City_NeedArmy(city);
            if (needArmy > 0)
            {
                var applyAmount = city.ForceScore < city.EnemyForceScore
                    ? city.Gold
                    : city.Gold - 200;
                var army = Math.Min(CoreMethod.City_RecruitArmy(city, applyAmount) + 100, needArmy);
                recruited = CityLogic.RecruitArmy(city, army) > 0;
            }

            return recruited;
        }

        /// <summary>
        /// Only cities facing enemy force recruit in this pass.
        /// </summary>
        internal static void City_RecruitArmyKingdom(Kingdom kingdom)
        {
            var times = 0;
            var cities = kingdom.GetCities().Where(c => c.EnemyForceScore > 0).ToArray();

            foreach (var city in cities)
            {
                if (City_RecruitArmyCity(city))
                {
                    times++;
                }
            }
        }

        /// <summary>
        /// Every city searches RateSmallToBig times with its general of highest Morality plus
        /// Intelligence. A found general is recruited on the spot and produces an employment event
        /// only when recruitment succeeds and he is super; found resources go straight into the
        /// city.
        /// </summary>
        internal static GameEvent[] City_Search(Kingdom kingdom)
        {
            var events = new List<GameEvent>();
            foreach (var city in kingdom.GetCities())
            {
                var general =
                    city.GetGenerals().OrderByDescending(g => g.Morality + g.Intelligence)
                        .FirstOrDefault();
                for (var i = 0; i < GameDifficulty.RateSmallToBig; i++)
                {
                    var resource = CoreMethod.City_Search(city, general);
                    if (resource is GeneralResource)
                    {
                        var generalResource = resource as GeneralResource;
                        var result = CityLogic.RecruitGeneral(city, generalResource.General, 0);
                        if (result && generalResource.General.IsSuper)
                        {
                            events.Add(new GameEvent(GameEventType.Employment, "武将出仕")
                            {
                                RelatedCities = new City[] { city },
                                Description =
                                    $"{generalResource.General.Name.Success()}感念{kingdom.GetKing().Name.Warning()}三顾之恩，已经加入{kingdom.Name.Warning()}！",
                            });
                        }
                    }
                    else if (resource is CityResource)
                    {
                        CityLogic.AddResource(city, resource as CityResource);
                    }
                }
            }

            return events.ToArray();
        }

        /// <summary>
        /// Three upkeep passes over cities ordered from least to most threatened. First, a city
        /// with Rule under 50 whose leader has Morality under 80 hands out 100 gold if it has 300,
        /// else 100 food if it has 500. Second, the most moral general builds disaster defence when
        /// it is under 50 and gold covers the fee plus 100, or under 90 on a 0.25 roll with the fee
        /// plus 200. Third, generals below 90 loyalty, best Score first, are rewarded.
        /// </summary>
        internal static void City_Prevention(Kingdom kingdom, GamePlay play)
        {
            // cities is a deferred OrderBy, so each pass sorts again with the current
            // EnemyForceScore.
            var cities = kingdom.GetCities().OrderBy(c => c.EnemyForceScore);

            var appeasedCount = 0;
            foreach (var city in cities)
            {
                var leader = city.GetLeader();
                if (city.Rule < 50 && leader.Morality < 80)
                {
                    var resource = new CityResource();
                    if (city.Gold >= 300)
                    {
                        resource.Gold = 100;
                    }
                    else if (city.Food >= 500)
                    {
                        resource.Food = 100;
                    }

                    if (!resource.IsNothing())
                    {
                        CityLogic.GivePeople(city, resource);
                        appeasedCount++;
                    }
                }
            }

            var antiDisasterCount = 0;
            foreach (var city in cities)
            {
                var general = city.GetGenerals().OrderByDescending(g => g.Morality).FirstOrDefault();
                var applyGold = CoreMethod.City_DevelopmentFee(general);
                if ((city.AntiDisaster < 50 && city.Gold >= applyGold + 100) ||
                    (city.AntiDisaster < 90 && CoreMethod.AI_Kingdom_Possible(city.GetKingdom(), 0.25f) &&
                     city.Gold >= applyGold + 200))
                {
                    var addedPoints = CityLogic.DevelopAntiDisaster(city, general, applyGold);
                    if (addedPoints > 0)
                    {
                        antiDisasterCount++;
                    }
                }
            }

            var rewardedCount = 0;
            foreach (var city in cities)
            {
                var generals = city.GetGenerals().Where(g => g.Loyal < 90).OrderByDescending(g => g.Score).ToArray();

                foreach (var general in generals)
                {
                    var resource = new CityResource();
                    if (general.IsSuper && city.Gold >= 200)
                    {
                        // A super general gets gold minus 500, kept between 10 and 100: 550 gold
                        // gives 50, 300 gives 10, 900 gives 100; other generals get 10 only when
                        // the city has 500 or more.
                        resource.Gold = GameMath.Clamp(city.Gold - 500, 10, 100);
                    }
                    else if (city.Gold >= 500)
                    {
                        resource.Gold = 10;
                    }

                    if (!resource.IsNothing() && CoreMethod.AI_Kingdom_Possible(kingdom,
                        GameDifficulty.RateSmallToBig))
                    {
                        var addPoints = CityLogic.RewardGeneral(city, general, resource);
                        // Above Pawn difficulty the points returned by RewardGeneral, kept between
                        // 1 and 10, are also added straight to Loyal while the general is still
                        // below 90.
                        if (general.Loyal < 90 && GameDifficulty.HigherThanPawn)
                        {
                            general.Loyal += GameMath.Clamp(addPoints, 1, 10);
                        }

                        rewardedCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Spends the remaining commands on farms, commerce and population. From month 4 to 10
        /// farms come first and commerce otherwise, switching when every city has reached 999 in
        /// one of them. Cities are taken in 200-point bands, lowest band first and the least
        /// threatened city within a band, and the kingdom's AiIndex makes the work cycle develop,
        /// develop, add population. The outer loop stops once a full pass spends no command.
        /// </summary>
        internal static void City_DevelopCity(Kingdom kingdom, GamePlay play)
        {
            var isSummer = play.Month >= 4 && play.Month <= 10;
            var isWinter = !isSummer;
            // True only when no city has Farm below 999; commIsMax is the same test for Commerce.
            var farmIsMax = kingdom.GetCities().Where(c => c.Farm < CityLogic.MAX_FARM).Count() == 0;
            var commIsMax = kingdom.GetCities().Where(c => c.Commerce < CityLogic.MAX_COMMERCE).Count() == 0;
            while (play.CommandCount > 0)
            {
                var instanceCommandCount = play.CommandCount;
                if (isSummer || commIsMax)
                {
                    if (!farmIsMax) //农田低于最大的时候才能加
                    {
                        var level = 200;
                        // Band search: a city qualifies when its value is above level − 200, at most
                        // level and below 999, and an empty band raises level by 200, up to the band
                        // of 801 to 998. Example: farms 150, 380 and 999: the 150 city is worked
                        // first, and once it passes 200 that band empties and the 380 city is taken.
                        while (level - 200 < CityLogic.MAX_FARM)
                        {
                            var instanceCount = play.CommandCount;
                            var city = kingdom.GetCities().Where(c => c.Farm <= level && c.Farm > level - 200 && c.Farm < CityLogic.MAX_FARM)
                                .OrderBy(c => c.EnemyForceScore).FirstOrDefault();
                            if (city == null)
                            {
                                level += 200;
                                continue;
                            }

                            var general =
                                city.GetGenerals().OrderByDescending(g => g.Morality).FirstOrDefault();
                            // AiIndex counts attempts, not successes: two develop calls bring it
                            // to remainder 2 modulo 3, then a successful AddPopulation resets it
                            // to 0. It is stored on the kingdom, so the rhythm carries across
                            // calls.
                            while (play.CommandCount > 0 && kingdom.AiIndex % 3 < 2)
                            {
                                var applyGold = CoreMethod.City_DevelopmentFee(general);
                                if (CityLogic.DevelopFarm(city, general, applyGold) > 0)
                                {
                                    play.CommandCount--;
                                }

                                kingdom.AiIndex++;
                            }

                            if (play.CommandCount > 0)
                            {
                                var applyGold = CoreMethod.City_DevelopmentFee(general);
                                if (kingdom.AiIndex % 3 == 2 && CityLogic.AddPopulation(city, general, applyGold) > 0)
                                {
                                    play.CommandCount--;
                                    kingdom.AiIndex = 0;
                                }
                            }

                            // A pass that spent nothing, or no commands left, ends the band loop;
                            // otherwise the same band is searched again, so a city keeps being
                            // worked until its value leaves the band.
                            if (instanceCount == play.CommandCount || play.CommandCount <= 0)
                            {
                                break;
                            }
                        }
                    }
                }

                if (isWinter || farmIsMax)
                {
                    // Mirrors the farm block for Commerce, with the same bands, ordering and
                    // AiIndex rhythm.
                    if (!commIsMax) //工商还没开满，开满了才急着开农田
                    {
                        var level = 200;
                        while (level - 200 < CityLogic.MAX_COMMERCE)
                        {
                            var instanceCount = play.CommandCount;
                            var city = kingdom.GetCities().Where(c => c.Commerce <= level && c.Commerce > level - 200 && c.Commerce < CityLogic.MAX_COMMERCE)
                                .OrderBy(c => c.EnemyForceScore).FirstOrDefault();
                            if (city == null)
                            {
                                level += 200;
                                continue;
                            }

                            var general =
                                city.GetGenerals().OrderByDescending(g => g.Morality).FirstOrDefault();
                            while (play.CommandCount > 0 && kingdom.AiIndex % 3 < 2)
                            {
                                var applyGold = CoreMethod.City_DevelopmentFee(general);
                                if (CityLogic.DevelopCommerce(city, general, applyGold) > 0)
                                {
                                    play.CommandCount--;
                                }

                                kingdom.AiIndex++;
                            }

                            if (play.CommandCount > 0)
                            {
                                var applyGold = CoreMethod.City_DevelopmentFee(general);
                                if (kingdom.AiIndex % 3 == 2 && CityLogic.AddPopulation(city, general, applyGold) > 0)
                                {
                                    play.CommandCount--;
                                    kingdom.AiIndex = 0;
                                }
                            }

                            if (instanceCount == play.CommandCount || play.CommandCount <= 0)
                            {
                                break;
                            }
                        }
                    }
                }

                // With farms and commerce maxed everywhere, population is added to the least
                // threatened city.
                if (commIsMax && farmIsMax && play.CommandCount > 0)
                {
                    // 不考虑菜的，用在刀刃上
                    var city = kingdom.GetCities().OrderBy(c => c.EnemyForceScore).FirstOrDefault();
                    var general =
                        city.GetGenerals().OrderByDescending(g => g.Morality).FirstOrDefault();
                    if (city != null)
                    {
                        var applyGold = CoreMethod.City_DevelopmentFee(general);
                        if (CityLogic.AddPopulation(city, general, applyGold) > 0)
                        {
                            play.CommandCount--;
                        }
                    }
                }

                // If no branch spent a command in this pass, nothing more can be done this turn.
                if (instanceCommandCount == play.CommandCount)
                {
                    break;
                }
            }
        }

        internal static void City_CureGeneralsKingdom(Kingdom kingdom)
        {
            foreach (var city in kingdom.GetCities())
            {
                City_CureGeneralsCity(city);
            }
        }

        /// <summary>
        /// Treats one general per city: the one with the highest ForceScore among those below full
        /// stamina.
        /// </summary>
        internal static void City_CureGeneralsCity(City city)
        {
            var general = city.GetGenerals().Where(g => g.CurrentStamina < g.Stamina)
                .OrderByDescending(g => g.ForceScore).FirstOrDefault();
            if (general != null)
            {
                GeneralLogic.Cure(general, false);
            }
        }

        /// <summary>
        /// On a chance of 0.15 × RateSmallToBig, the highest-Force general below
        /// GameParams.GENERAL_CANSTUDY_INTELLIGENCE studies; at most one general per call.
        /// </summary>
        internal static void City_StudyGenerals(Kingdom kingdom)
        {
            if (CoreMethod.AI_Kingdom_Possible(kingdom, 0.15f * GameDifficulty.RateSmallToBig))
            {
                var general = kingdom.GetGenerals().Where(g => g.Intelligence < GameParams.GENERAL_CANSTUDY_INTELLIGENCE)
                    .OrderByDescending(g => g.Force).FirstOrDefault();
                if (general != null)
                {
                    GeneralLogic.Study(general, false);
                }
            }
        }

        /// <summary>
        /// Buys at most one item per call. Generals are taken best Score first; each needs a passed
        /// chance roll and a city with 2000 gold or more. The candidate is the city-shop item of
        /// the same type, not special, with the highest Id; it is bought if the current item is not
        /// special and has a lower Property, the weapon being checked before the armor.
        /// </summary>
        internal static void City_BuyEquipments(Kingdom kingdom)
        {
            var generals = kingdom.GetGenerals().OrderByDescending(g => g.Score);
            foreach (var general in generals)
            {
                if (!CoreMethod.AI_Kingdom_Possible(kingdom, 0.15f * GameDifficulty.RateSmallToBig)
                    || general.GetCity().Gold < 2000)
                {
                    continue;
                }

                var weapon = general.GetWeapon();
                var betterWeapon =
                    GameData.GetEquipmentsByType(EquipmentGainMethod.CityShop, weapon.Type)
                        .Where(e => !EquipmentLogic.IsSpecial(e))
                        .OrderBy(e => e.Id).Last();
                if (!EquipmentLogic.IsSpecial(weapon) && weapon.Property < betterWeapon.Property)
                {
                    GeneralLogic.PurchaseEquipment(general, betterWeapon);
                    break;
                }

                var armor = general.GetArmor();
                var betterArmor =
                    GameData.GetEquipmentsByType(EquipmentGainMethod.CityShop, armor.Type)
                        .Where(e => !EquipmentLogic.IsSpecial(e))
                        .OrderBy(e => e.Id).Last();
                if (!EquipmentLogic.IsSpecial(armor) && armor.Property < betterArmor.Property)
                {
                    GeneralLogic.PurchaseEquipment(general, betterArmor);
                    break;
                }
            }
        }

        /// <summary>
        /// Chooses a duel move by weighting six options and letting GameMath.Possibility pick one;
        /// its index plus one is cast to DuelCommand, with weights passed as attack, defence,
        /// avoid, induce, instigate, dodge. Attack starts at 50 plus 0.7 of the Force gap, 0.3 of
        /// the stamina gap and a draw from ±10, clamped to 0..100, and defence takes the rest.
        /// Example: Force 90 against 80, stamina 100 against 80 and a zero draw give attack 63 and
        /// defence 37.
        /// </summary>
        public static DuelCommand Duel_Command(DuelGeneral ai, DuelGeneral player)
        {
            var ag = ai.General;
            var pg = player.General;
            var forceScoreGap = ag.Force - pg.Force;
            var staminaGap = ag.CurrentStamina - pg.CurrentStamina;

            var boldRate = 50;
            var attackRate = (int)GameMath.Clamp(boldRate + forceScoreGap * 0.7f + staminaGap * 0.3f +
                                                   GameMath.Rand(-10, 10), 0f, 100f);
            var defenseRate = 100 - attackRate;

            var avoidRate = 0;
            var instigateRate = 0;
            var dodgeRate = 0;
            var inducedRate = 0;
            // Below a third of its stamina the AI moves 30 weight into avoid, below half 20, at
            // the cost of attack and defence.
            if (ag.CurrentStamina < ag.Stamina / 3)
            {
                attackRate -= 20;
                defenseRate -= 10;
                avoidRate = 30;
            }
            else if (ag.CurrentStamina < ag.Stamina / 2)
            {
                attackRate -= 10;
                defenseRate -= 10;
                avoidRate = 20;
            }

            // A stronger or fresher AI turns part of that avoid weight back, up to all of it:
            // Force gap 10 and stamina gap 20 give 6 + 8 = 14, leaving avoid 6; with stamina
            // ahead, 14 ÷ 3 = 4 goes to defence and 28 ÷ 3 = 9 to attack, and with stamina behind
            // the split is reversed.
            var moreAvoidRate = (int)GameMath.Clamp(forceScoreGap * 0.6f + staminaGap * 0.4f, 0f, avoidRate);
            if (moreAvoidRate > 0)
            {
                avoidRate -= moreAvoidRate;
                if (staminaGap >= 0)
                {
                    defenseRate += moreAvoidRate / 3;
                    attackRate += moreAvoidRate * 2 / 3;
                }
                else
                {
                    defenseRate += moreAvoidRate * 2 / 3;
                    attackRate += moreAvoidRate / 3;
                }
            }

            var inducedChance = 0.000f;
            CoreMethod.Duel_Induce(ai, player, out inducedChance);
            // If CoreMethod.Duel_Induce reports a chance of 0.25 or more, inducing takes 20 plus
            // the whole remaining avoid weight, and avoid drops to 0.
            if (inducedChance >= 0.25f)
            {
                inducedRate = 20 + avoidRate;
                attackRate -= 10;
                defenseRate -= 10;
                avoidRate = 0;
            }

            // An instigate weight of 20 appears when the AI is at a third of its stamina or less
            // while the player keeps half or more.
            if (ag.CurrentStamina <= ag.Stamina / 3 && pg.CurrentStamina >= pg.Stamina / 2)
            {
                instigateRate = 20;
                attackRate -= 10;
                defenseRate -= 10;
            }

            // Under 10 stamina the instigate weight is moved to dodge.
            if (ag.CurrentStamina < 10)
            {
                dodgeRate = instigateRate;
                instigateRate = 0;
            }

            // Ghost and Boss forms fold dodge into avoid, so they never get a dodge weight.
            if (ag.Data.Form == GeneralForm.Ghost || ag.Data.Form == GeneralForm.Boss)
            {
                avoidRate += dodgeRate;
                dodgeRate = 0;
            }

            // A general who is not Employed folds dodge into instigate and induce into avoid,
            // leaving both of those at zero.
            if (ag.Data.Status != GeneralStatus.Employed)
            {
                instigateRate += dodgeRate;
                avoidRate += inducedRate;
                dodgeRate = inducedRate = 0;
            }

            var r = GameMath.Possibility(attackRate, defenseRate, avoidRate, inducedRate, instigateRate, dodgeRate);

            return (DuelCommand)(r + 1);
        }

        /// <summary>
        /// Resets the skirmish flags; it has to run before the first Fight_AICommand of each
        /// skirmish, since the flags are only ever set, not cleared, during a fight.
        /// </summary>
        internal static void Fight_AIPrepare()
        {
            _AI_Fight_InDanger = false;
            _AI_Fight_Leader_Dying = false;
            _AI_Fight_EnterDyingTurn = 999;
        }

        /// <summary>
        /// Sets commands for every living AI unit for the turn and returns one command for the
        /// caller. It reads the balance of troops and Force, lets Fight_AI_ThinkStrategy spend
        /// strategy points and SkillLogic adjust isRetreatAvoid, then orders soldiers and the
        /// general; later steps may order the leader to flee or mark him captured. The result is
        /// Flee if the leader flees, otherwise the first soldier's command, or the leader's when no
        /// soldier is listed.
        /// </summary>
        internal static FightCommand Fight_AICommand()
        {
            var fight = FightLogic.Current;
            var playerArmy = fight.PlayerArmy;
            var playerLeader = playerArmy.Leader;
            var playerGeneral = playerArmy.BattleArmy.General;

            var aiArmy = fight.AIArmy;
            var aiLeader = aiArmy.Leader;
            var aiGeneral = aiArmy.BattleArmy.General;

            var aiArmyAmount = FightArmyLogic.GetArmyAmount(aiArmy, false);
            var playerArmyAmount = FightArmyLogic.GetArmyAmount(playerArmy, false);
            var aiForceRate = (float)aiGeneral.Force / playerGeneral.Force;
            // isWinSoon compares own troops plus leader, scaled by the Force ratio, with twice the
            // player's: with equal Force, 600 + 100 against 300 + 40 gives 700 > 680, so it holds.
            var isWinSoon = (aiArmyAmount + aiLeader.Amount) * aiForceRate > (playerArmyAmount + playerLeader.Amount) * 2;

            // isRetreatAvoid holds when the Force edge exceeds the Intelligence edge, give or take
            // a ±10 draw, and later pushes soldiers forward.
            var isRetreatAvoid = aiGeneral.Force - playerGeneral.Force - (aiGeneral.Intelligence - playerGeneral.Intelligence) + GameMath.Rand(-10, 10) > 0;
            // isAberrance lets the general himself advance when the AI outnumbers a player force
            // of 200 or fewer and has the higher Force.
            var isAberrance = aiArmyAmount > playerArmyAmount && playerArmyAmount <= 200 && aiGeneral.Force > playerGeneral.Force;

            var allAttackersCount = FightFieldLogic.FindAttackingEnemies(aiLeader).Length;
            var allDefendersCount = FightFieldLogic.FindAttackingEnemies(playerLeader).Length;
            var soldierToLeaderAttackers = aiArmy.Units.Where(u => u.Type != FightUnitType.General)
                .Sum(u => FightFieldLogic.FindAttackingEnemies(u).Length);

            // fleeAllowed gates both flee orders below: a leader with 10 or fewer men at a
            // difficulty not above Pawn is never ordered to flee.
            var fleeAllowed = aiLeader.Amount > 10 || GameDifficulty.HigherThanPawn;

            var nearestUnitInRangeSize = FightFieldLogic.GetEnemyByRange(aiLeader, 3).Length;

            Fight_AI_ThinkStrategy();

            SkillLogic.AI_ApplyFightStart(fight, ref isRetreatAvoid);

            foreach (var aiUnit in aiArmy.Units)
            {
                if (aiUnit.Status == FightUnitStatus.Dead || aiUnit.Status == FightUnitStatus.Flee)
                {
                    continue;
                }

                // When the player defends, soldiers start this turn with Forward.
                if (fight.PlayerSide == FightSide.Defender)
                {
                    if (aiUnit.Type != FightUnitType.General)
                    {
                        aiUnit.Command = FightCommand.Forward;
                    }
                }

                // Soldiers also go Forward when winning soon, favoured by isRetreatAvoid or
                // already engaged, outside a castle, or when any enemy is within 3 of the leader;
                // the general joins only under isAberrance.
                if (((isWinSoon || isRetreatAvoid || soldierToLeaderAttackers > 0) &&
                     !fight.InCastle) || nearestUnitInRangeSize > 0)
                {
                    if (aiUnit.Type != FightUnitType.General)
                    {
                        aiUnit.Command = FightCommand.Forward;
                    }
                    else if (isAberrance)
                    {
                        aiUnit.Command = FightCommand.Forward;
                    }
                }

                if (aiUnit.Type == FightUnitType.General)
                {
                    // attackersAmount is the total size of the enemies attacking the general, compared
                    // with 100 × the Force ratio: at a ratio of 1.2 the general advances once 120
                    // or more are on him, and flees above that if dying, not winning soon and
                    // allowed to flee; below it he waits.
                    var attackersAmount =
                      FightFieldLogic.FindAttackingEnemies(aiUnit).Sum(u => u.Amount);

                    if (FightArmyLogic.IsLeaderDying(aiArmy) && !isWinSoon && attackersAmount > 100f * aiForceRate
                        && fleeAllowed)
                    {
                        aiUnit.Command = FightCommand.Flee;
                    }
                    else if (attackersAmount >= 100f * aiForceRate)
                    {
                        aiUnit.Command = FightCommand.Forward;
                    }
                    else
                    {
                        aiUnit.Command = FightCommand.Wait;
                    }
                }

                // Runs after the advance rules and overrides them: soldiers defend while the
                // leader is under attack, and a Defence order left from earlier turns becomes Wait
                // when he is not.
                if (aiUnit.Type != FightUnitType.General)
                {
                    if (allAttackersCount > 0)
                    {
                        aiUnit.Command = FightCommand.Defence;
                    }
                    else if (aiUnit.Command == FightCommand.Defence)
                    {
                        aiUnit.Command = FightCommand.Wait;
                    }
                }
            }

            // Records the first turn the leader is dying; the flag then stays set for the
            // skirmish.
            if (!_AI_Fight_Leader_Dying && FightArmyLogic.IsLeaderDying(aiArmy))
            {
                _AI_Fight_Leader_Dying = true;
                _AI_Fight_EnterDyingTurn = fight.Turn;
            }

            if (!_AI_Fight_InDanger && !isWinSoon && FightArmyLogic.IsWeak(aiArmy))
            {
                _AI_Fight_InDanger = true;
            }

            if ((_AI_Fight_Leader_Dying || _AI_Fight_InDanger))
            {
                // From turn 6 on, a leader neither captured nor dead flees when dying and under
                // attack, or when the army is in danger and not winning soon.
                if (fight.Turn > 5 && aiLeader.Status != FightUnitStatus.Capture &&
                    aiLeader.Status != FightUnitStatus.Dead && fleeAllowed)
                {
                    if ((allAttackersCount > 0 && _AI_Fight_Leader_Dying) || (!isWinSoon && _AI_Fight_InDanger))
                    {
                        aiLeader.Command = FightCommand.Flee;
                    }
                }
            }

            // An active Stop strategy on the AI army holds the leader with Wait, overriding a flee
            // order.
            if (FightArmyLogic.HasStrategy(aiArmy, FightStrategy.Stop))
            {
                aiLeader.Command = FightCommand.Wait;
            }

            if (_AI_Fight_Leader_Dying)
            {
                var max = GameMath.Max(aiGeneral.Force, aiGeneral.Intelligence);
                // retreatTimeUp needs more turns since dying than max(Force, Intelligence) ÷ a
                // draw from 6–7 plus 5–10. Example: max 90 and dying from turn 8: 90 ÷ 6 = 15 plus
                // 7 makes 22, so it holds from turn 31.
                var retreatTimeUp = fight.Turn - _AI_Fight_EnterDyingTurn > max / GameMath.Rand(6, 7) + GameMath.Rand(5, 10)
                                    && fight.Turn > 5;
                var impossibleDirection = FightArmyLogic.GetBackwardDirection(aiArmy);
                var retreatPoint = FightUnitLogic.GetFleeLocation(aiLeader);
                var retreatDirection =
                    FightFieldLogic.FindTowardLocation(aiLeader, retreatPoint, impossibleDirection);
                var loyalRate = SkillLogic.ApplyFightAIFleeFixRate(aiGeneral);
                // captureRate is 116 − 5 × RateSmallToBig plus the skill adjustment; loyalty above
                // 90 beyond that adjustment lowers the troop thresholds below.
                var captureRate = 116 - GameDifficulty.RateSmallToBig * 5 + loyalRate;
                var loyalReduce = GameMath.Clamp(aiGeneral.Loyal - 90 - loyalRate, 0, 99999);

                if (aiLeader.Amount > 0)
                {
                    // && binds before ||: capture is considered when the leader has under 20–25
                    // men less loyalReduce and time is up, or under 25–30 less loyalReduce with no
                    // retreat direction while his X lies between 1 and 18.
                    if ((aiLeader.Amount < 10 * GameMath.Rand(2f, 2.5f) - loyalReduce && retreatTimeUp) ||
                        aiLeader.Amount < 10 * GameMath.Rand(2.5f, 3f) - loyalReduce && retreatDirection == null &&
                        aiLeader.Location.X > 0 && aiLeader.Location.X < 19)
                    {
                        // The roll is captureRate − Loyal against 100: rate 2, no skill adjustment
                        // and Loyal 80 give 26. It also needs enemies attacking the leader, an
                        // Employed general who is neither Boss nor Ghost, and a player kingdom for
                        // which KingdomLogic.IsTarget is false.
                        if (allAttackersCount > 0 && GameMath.Rate(captureRate - aiGeneral.Loyal, 100)
                            && aiGeneral.Data.Status == GeneralStatus.Employed
                            && aiGeneral.Data.Form != GeneralForm.Boss &&
                            aiGeneral.Data.Form != GeneralForm.Ghost &&
                            !KingdomLogic.IsTarget(playerGeneral.Data.GetKingdom()))
                        {
                            aiLeader.Status = FightUnitStatus.Capture;
                        }
                    }
                }
            }

            var soldier =
                aiArmy.Units.FirstOrDefault(u => u.Type != FightUnitType.General);

            return aiLeader.Command == FightCommand.Flee
                ? FightCommand.Flee
                : (soldier == null ? aiLeader.Command : soldier.Command);
        }

        /// <summary>
        /// Uses up to five skirmish strategies in a fixed order: Stop, LongBow, FireArrow, Raise
        /// and Bomb. StrategyPoint is read again before each, so an earlier use that lowers it can
        /// rule out later ones, and several checks compare the points with the next strategy's cost
        /// so the cheaper one is used when the dearer one is out of reach.
        /// </summary>
        private static void Fight_AI_ThinkStrategy()
        {
            var fight = FightLogic.Current;
            var playerArmy = fight.PlayerArmy;
            var playerLeader = playerArmy.Leader;
            var playerGeneral = playerArmy.BattleArmy.General;

            var aiArmy = fight.AIArmy;
            var aiLeader = aiArmy.Leader;
            var aiGeneral = aiArmy.BattleArmy.General;

            var aiArmyAmount = FightArmyLogic.GetArmyAmount(aiArmy, false);
            var playerArmyAmount = FightArmyLogic.GetArmyAmount(playerArmy, false);
            var aiForceRate = (float)aiGeneral.Force / playerGeneral.Force;
            var canWinSoon = (aiArmyAmount + aiLeader.Amount) * aiForceRate >
                             (playerArmyAmount + playerLeader.Amount) * 2;

            var allAttackersCount = FightFieldLogic.FindAttackingEnemies(aiLeader).Length;
            var allDefendersCount = FightFieldLogic.FindAttackingEnemies(playerLeader).Length;
            var soldierToLeaderAttackers = aiArmy.Units.Where(u => u.Type != FightUnitType.General)
                .Sum(u => FightFieldLogic.FindAttackingEnemies(u).Length);

            var stopCost = CoreMethod.Fight_GetStrategyCost(FightStrategy.Stop);
            var longBowCost = CoreMethod.Fight_GetStrategyCost(FightStrategy.LongBow);
            var fireArrowCost = CoreMethod.Fight_GetStrategyCost(FightStrategy.FireArrow);
            var raiseCost = CoreMethod.Fight_GetStrategyCost(FightStrategy.Raise);
            var bombCost = CoreMethod.Fight_GetStrategyCost(FightStrategy.Bomb);

            // 使用撤退
            if (allDefendersCount > 0 || (playerGeneral.IsWeak() && playerLeader.Command == FightCommand.Flee))
            {
                // Stop is used while the player's leader is under attack, or when the player's
                // general is weak and fleeing, unless Stop is already active on the player's army.
                if (aiArmy.StrategyPoint >= stopCost && !FightArmyLogic.HasStrategy(playerArmy, FightStrategy.Stop))
                {
                    FightArmyLogic.UseStrategy(aiArmy, FightStrategy.Stop);
                }
            }
            // 使用箭术
            var archerAmount = FightArmyLogic.GetUnitAmountByType(aiArmy, FightUnitType.Archer, false);
            var archerAttackers = aiArmy.Units.Where(a =>
                    a.Type == FightUnitType.Archer && FightFieldLogic.FindBestTarget(a, false, 2, false) != null)
                .Count();
            // LongBow is left out of castle fights from General difficulty up. It needs 200
            // archers and two or more archers with a target from FindBestTarget at range 2, and is
            // used only to answer a player LongBow or when FireArrow is unaffordable and the AI is
            // not winning soon.
            if (GameDifficulty.LowerThanGeneral || !fight.InCastle)
            {
                if (archerAmount >= 200 && aiArmy.StrategyPoint >= longBowCost && archerAttackers > 1)
                {
                    if (FightArmyLogic.HasStrategy(playerArmy, FightStrategy.LongBow) ||
                        aiArmy.StrategyPoint < fireArrowCost && !canWinSoon)
                    {
                        FightArmyLogic.UseStrategy(aiArmy, FightStrategy.LongBow);
                    }
                }
            }

            var archerCanAttack = aiArmy.Units.Where(a =>
                    a.Type == FightUnitType.Archer && FightFieldLogic.FindBestTarget(a, true, 1, false) != null)
                .Count();
            // FireArrow needs 200 archers and three or more archers with a target from
            // FindBestTarget at range 1; it is used when Raise is out of reach and the AI is not
            // winning soon, or whenever SkillLogic.AdaptSkill reports skill 108 for the player's
            // general.
            if (archerAmount >= 200 && aiArmy.StrategyPoint >= fireArrowCost && archerCanAttack > 2)
            {
                if (aiArmy.StrategyPoint < raiseCost && !canWinSoon ||
                    SkillLogic.AdaptSkill(playerGeneral.Data, 108))
                {
                    FightArmyLogic.UseStrategy(aiArmy, FightStrategy.FireArrow);
                }
            }

            if (aiArmy.StrategyPoint >= raiseCost)
            {
                // Raise is used when soldiers are engaged and the AI is not winning soon, provided
                // Bomb is out of reach or the army has 300 or more troops.
                if (aiArmy.StrategyPoint < bombCost || aiArmyAmount >= 300)
                {
                    if (soldierToLeaderAttackers > 0 && !canWinSoon)
                    {
                        FightArmyLogic.UseStrategy(aiArmy, FightStrategy.Raise);
                    }
                }
            }

            if (aiArmy.StrategyPoint >= bombCost && aiArmy.General.Intelligence >= 93)
            {
                // Bomb needs Intelligence 93. The area is the points GetSquarePoints returns
                // around the cell two ahead of the leader in the forward direction, e.g. (7, 3)
                // for a leader at (5, 3) facing right, and it is used only if enemies there total
                // more than 1 man and no AI unit stands in it.
                var forward = FightArmyLogic.GetForwardDirection(aiArmy);
                var frontLocation = aiLeader.Location + (forward == FightUnitDirection.Left
                                        ? Point.Left * 2
                                        : Point.Right * 2);
                var frontPoints = FightFieldLogic.GetSquarePoints(frontLocation);
                var reducesEnemyPower =
                    playerArmy.Units.Where(a => frontPoints.Contains(a.Location)).Select(a => a.Amount).Sum();
                var reducesSelfPower =
                    aiArmy.Units.Where(a => frontPoints.Contains(a.Location)).Select(a => a.Amount).Sum();
                // 释放爆裂,敌军在范围内,自己不在范围内
                if (reducesEnemyPower > 1 && reducesSelfPower == 0)
                {
                    FightArmyLogic.UseStrategy(aiArmy, FightStrategy.Bomb);
                }
            }
        }

        /// <summary>
        /// Picks a formation. When the player attacks a castle the AI uses Castle; when the AI
        /// attacks one, GameMath.Rate(Intelligence, 100) decides between the considered choice,
        /// Bird with fewer than 4 cavalry and SidetWind otherwise, and a random formation value 1
        /// or 2; field fights take a random value from 1 to 4.
        /// </summary>
        internal static FightFormat Fight_AI_SelectFormat(Fight fight)
        {
            if (fight.InCastle)
            {
                if (fight.PlayerSide == FightSide.Attacker)
                {
                    return FightFormat.Castle;
                }
                else
                {
                    var cavalryCount = CoreMethod.Fight_GetUnitCountByType(fight.AIArmy.General, false)[FightUnitType.Cavary];
                    if (GameMath.Rate(fight.AIArmy.General.Intelligence,100))
                    {
                        return cavalryCount < 4 ? FightFormat.Bird : FightFormat.SidetWind;
                    }
                    return (FightFormat)GameMath.Rand(1, 2);
                }
            }
            else
            {
                return (FightFormat)GameMath.Rand(1, 4);
            }
        }

        /// <summary>
        /// One campaign turn for an AI kingdom. GamePlayLogic.CheckAndAdapt runs before and after,
        /// and Kingdom_AI_Adjustment runs on both sides of the administration so troops, money and
        /// generals are redistributed before any attack is planned. A rival city is considered
        /// first; a city with KingdomId 0 is tried only when that produced no events.
        /// </summary>
        public static GameEvent[] Kingdom_Domination(Kingdom kingdom, GamePlay play)
        {
            GamePlayLogic.CheckAndAdapt(play);
            var strategyEvents = _kingdom_Strategy(kingdom, play);
            Kingdom_AI_Adjustment(kingdom);
            var adminEvents = Kingdom_AI_Admin(kingdom, play);
            Kingdom_AI_Adjustment(kingdom);
            GamePlayLogic.CheckAndAdapt(play);
            var battleEvents = _kingdom_Battle_OtherCity(kingdom, play);
            if (battleEvents.Length == 0)
            {
                battleEvents = _kingdom_Battle_EmptyCity(kingdom, play);
            }

            var events = new List<GameEvent>();
            events.AddRange(strategyEvents);
            events.AddRange(adminEvents);
            events.AddRange(battleEvents);
            return events.ToArray();
        }

        /// <summary>
        /// Takes a neighbouring city with KingdomId 0, spending a command; the battle was created
        /// with WinSide Attack, so it is finalized without emulation and both the start and capture
        /// events are reported.
        /// </summary>
        private static GameEvent[] _kingdom_Battle_EmptyCity(Kingdom kingdom, GamePlay play)
        {
            var events = new List<GameEvent>();
            var battle = Kingdom_AttackEmptyCity(kingdom);
            if (battle != null)
            {
                play.CommandCount--;
                var gameEvent = new GameEvent(GameEventType.AttackOtherCity, "进攻无主城市")
                {
                    RelatedBattle = battle,
                    Description =
                        $"{kingdom.Name.Success()}开始进攻{battle.TargetCity.Name.Warning()}"
                };
                events.Add(gameEvent);

                BattleLogic.FinalizeBattle(battle);

                var resultEvent = new GameEvent(GameEventType.AttackSuccess, "成功占领无主城市")
                {
                    RelatedBattle = battle,
                    Description =
                        $"{kingdom.Name.Success()}成功占领{battle.TargetCity.Name.Warning()}"
                };
                events.Add(resultEvent);
            }

            return events.ToArray();
        }

        /// <summary>
        /// Attacks a rival city. When the player's city is the target, only the start event is
        /// returned with the battle attached for play; other battles are emulated, finalized,
        /// reported, and followed by an extinction event when the target kingdom is left Extinct.
        /// </summary>
        private static GameEvent[] _kingdom_Battle_OtherCity(Kingdom kingdom, GamePlay play)
        {
            var events = new List<GameEvent>();
            var battle = Kingdom_AttackOtherKingdomCity(kingdom);
            if (battle != null)
            {
                var eventType = (battle.PlayerSide == BattleSide.Defence)
                        ? GameEventType.AttackPlayerCity
                        : GameEventType.AttackOtherCity;
                var gameEvent = new GameEvent(eventType, eventType == GameEventType.AttackPlayerCity ? "进攻我方城市" : "进攻他方城市")
                {
                    RelatedBattle = battle,
                    Description =
                        $"{kingdom.Name.Success()}开始进攻{battle.TargetKingdom.Name.Warning()}的{battle.TargetCity.Name.Warning()}"
                };
                events.Add(gameEvent);

                if (gameEvent.Type == GameEventType.AttackOtherCity)
                {
                    Kingdom_EmulateBattle(battle);
                    events.Add(GameEventLogic.GetBattleResultEvent(battle));
                    BattleLogic.FinalizeBattle(battle);
                    if (battle.TargetKingdom.Status == KingdomStatus.Extinct)
                    {
                        var extinctEvent = new GameEvent(GameEventType.Extinct, "势力灭亡")
                        {
                            Description =
                                $"{battle.TargetKingdom.Name.Danger()}退出历史舞台,永远消逝在历史的长河中!",
                        };
                        events.Add(extinctEvent);
                    }
                }
            }

            return events.ToArray();
        }

        private static GameEvent[] _kingdom_Strategy(Kingdom kingdom, GamePlay play)
        {
            var events = new List<GameEvent>();
            var discordEvent = Kingdom_SowDiscord(kingdom, play);
            if (discordEvent != null)
            {
                events.Add(discordEvent);
            }

            return events.ToArray();
        }

        /// <summary>
        /// Administration in fixed order: search, recruiting, upkeep, development (which spends the
        /// remaining commands), curing, study and purchases; only the search produces events.
        /// </summary>
        private static GameEvent[] Kingdom_AI_Admin(Kingdom kingdom, GamePlay play)
        {
            var events = new List<GameEvent>();
            events.AddRange(City_Search(kingdom));
            City_RecruitArmyKingdom(kingdom);
            City_Prevention(kingdom, play);
            City_DevelopCity(kingdom, play);
            City_CureGeneralsKingdom(kingdom);
            City_StudyGenerals(kingdom);
            City_BuyEquipments(kingdom);
            return events.ToArray();
        }

        /// <summary>
        /// The order matters: leaders are set first because general balancing and troop pooling
        /// read each city's leader, troops are pooled after generals have moved, and resources come
        /// last because they are split by each threatened city's general count.
        /// </summary>
        private static void Kingdom_AI_Adjustment(Kingdom kingdom)
        {
            Kingdom_AssignCityLeader(kingdom);
            Kingdom_BalanceCityGenerals(kingdom);
            Kingdom_AdjustArmy(kingdom);
            Kingdom_BalanceCityResource(kingdom);
        }

        /// <summary>
        /// Short reshuffle for a running AI kingdom: rebalance, recruit in threatened cities,
        /// rebalance again so the new troops are spread, then cure one general per city.
        /// </summary>
        internal static void Kingdom_AI_Strategy(Kingdom kingdom)
        {
            if (kingdom != null && kingdom.Status == KingdomStatus.Running && KingdomLogic.IsAI(kingdom))
            {
                Kingdom_AI_Adjustment(kingdom);
                City_RecruitArmyKingdom(kingdom);
                Kingdom_AI_Adjustment(kingdom);
                City_CureGeneralsKingdom(kingdom);
            }
        }

        /// <summary>
        /// The same sequence narrowed to one city's recruiting and curing, with the whole kingdom
        /// still rebalanced twice.
        /// </summary>
        internal static void City_AI_Strategy(City city)
        {
            var kingdom = city.GetKingdom();
            if (kingdom != null && kingdom.Status == KingdomStatus.Running && KingdomLogic.IsAI(kingdom))
            {
                Kingdom_AI_Adjustment(kingdom);
                City_RecruitArmyCity(city);
                Kingdom_AI_Adjustment(kingdom);
                City_CureGeneralsCity(city);
            }
        }

        /// <summary>
        /// Tries to subvert a general in a neighbouring rival city, using the kingdom's
        /// highest-Intelligence general. The candidate is the employed foreign general with the
        /// lowest loyalty below an Ambitious-based threshold. If a chance roll passes and a
        /// defection candidate exists, defection is tried; otherwise a second roll may sow discord
        /// using a wider threshold. A command is spent only on success, and null is returned with
        /// no command left or nothing to report.
        /// </summary>
        internal static GameEvent Kingdom_SowDiscord(Kingdom kingdom, GamePlay play)
        {
            if (play.CommandCount <= 0)
            {
                return null;
            }

            var cityIds = new List<short>();
            foreach (var city in kingdom.GetCities())
            {
                cityIds.AddRange(city.ConnectedCityIds);
            }

            var kingdomConnectedCityIds = cityIds.Distinct().ToArray();

            GameEvent gameEvent = null;

            var ambitiousRate = kingdom.Ambitious / 100f;

            var spyMaker =
                kingdom.GetGenerals().OrderByDescending(g => g.Intelligence).First();

            // betrayLoyal is 30 − 10 × (1 − Ambitious ÷ 100) + 1: Ambitious 50 gives 26, 100 gives
            // 31 and 0 gives 21, and only generals below it are candidates.
            var betrayLoyal = GameMath.Int(30 - 10 * (1 - ambitiousRate) + 1);
            var betray =
                GameData.GetActiveGenerals().Where(g =>
                    kingdomConnectedCityIds.Contains(g.CityId) &&
                    g.Status == GeneralStatus.Employed && g.GetCity().KingdomId != kingdom.Id &&
                    g.Loyal < betrayLoyal
                ).OrderBy(g => g.Loyal).FirstOrDefault();

            // 叛变
            if (CoreMethod.AI_Kingdom_Possible(kingdom, 0.5f * GameDifficulty.RateSmallToBig) && betray != null)
            {
                var targetKingdom = betray.GetKingdom();
                if (GeneralLogic.InstigateDefection(spyMaker, betray))
                {
                    gameEvent = new GameEvent(GameEventType.Instigate, "策反他方武将")
                    {
                        Reporter = betray,
                        Description =
                            $"{kingdom.Name.Warning()}已经成功策反{targetKingdom.Name.Warning()}的{betray.Name.Danger()},{betray.Name.Danger()}加入{kingdom.Name.Warning()}!",
                    };
                    play.CommandCount--;
                }
            }
            else
            {
                // Reached when the defection roll fails or nobody is below betrayLoyal; the
                // threshold has the same shape from 90, so Ambitious 50 gives 86, and the chance
                // is rolled again.
                var dangerLoyal = GameMath.Int(90 - 10 * (1 - ambitiousRate) + 1);
                var sow =
                    GameData.GetActiveGenerals().Where(g =>
                        kingdomConnectedCityIds.Contains(g.CityId) &&
                        g.Status == GeneralStatus.Employed && g.GetCity().KingdomId != kingdom.Id &&
                        g.Loyal < dangerLoyal
                    ).OrderBy(g => g.Loyal).FirstOrDefault();
                if (CoreMethod.AI_Kingdom_Possible(kingdom, 0.5f * GameDifficulty.RateSmallToBig) && sow != null &&
                    GeneralLogic.SowDiscord(spyMaker, sow) > 0)
                {
                    // Discord is reported only when the target belongs to the player; otherwise it
                    // still costs the command but produces no event.
                    if (sow.GetKingdom() == play.PlayerKingdom)
                    {
                        gameEvent = new GameEvent(GameEventType.Sow, "离间他方武将")
                        {
                            Description =
                                $"{kingdom.Name.Warning()}正在试图离间{sow.GetCity().GetKingdom().Name.Warning()}的{"武将".Danger()}",
                        };
                    }

                    play.CommandCount--;
                }
            }

            return gameEvent;
        }

        #region 攻城
        /// <summary>
        /// Plans an attack on a neighbouring city with KingdomId 0. The target is the one whose
        /// strongest enemy neighbour, scaled by that kingdom's AI_Kingdom_AdjustRate, is weakest
        /// and below 9999, more developed first on ties. Generals are gathered weakest first from
        /// the kingdom's strongest cities, a city releasing one only while what remains still
        /// outweighs its own top enemy by shouldGain, until the group beats the target's threat.
        /// After a chance roll the battle is built with no defending corps and already won.
        /// </summary>
        internal static Battle Kingdom_AttackEmptyCity(Kingdom kingdom)
        {
            var kingdomConnectedCityIds = new List<short>();
            foreach (var city in kingdom.GetCities())
            {
                kingdomConnectedCityIds.AddRange(city.ConnectedCityIds);
            }

            var emptyCities = kingdomConnectedCityIds.Distinct().Select(GameData.GetCityById).Where(c => c.KingdomId == 0);

            var targetCities = emptyCities.OrderByDescending(c => c.DevelopmentScore).ToArray();
            City targetCity = null;
            var minAmount = 9999f;
            foreach (var city in targetCities)
            {
                var topEnemyCity = city.TopEnemyCity;
                // A city with no TopEnemyCity counts as threat 0, so it is kept unless an earlier,
                // more developed city also scored 0.
                var amount = topEnemyCity != null ? topEnemyCity.ForceScore * CoreMethod.AI_Kingdom_AdjustRate(topEnemyCity.GetKingdom())
                    : 0;
                if (amount < minAmount)
                {
                    targetCity = city;
                    minAmount = amount;
                }
            }

            Battle battle = null;
            var srcAdjust = CoreMethod.AI_Kingdom_AdjustRate(kingdom);
            var srcRevise = CoreMethod.AI_Kingdom_ReduceRate(kingdom);
            // gainLoss falls by 0.01 a year from 0.8, so later in the game a smaller margin
            // suffices: year 10 gives 0.7, which is then scaled by AI_Kingdom_ReduceRate.
            var gainLoss = 0.8f - GameData.GetGamePlay().PassYear * 0.01f;
            var shouldGain = gainLoss * srcRevise;
            if (targetCity != null)
            {
                var forceGenerals = new List<General>();
                var sortedFriendCities = kingdom.GetCities().OrderByDescending(c => c.ForceScore).ToArray();
                foreach (var city in sortedFriendCities)
                {
                    var cityScore = city.ForceScore;
                    var topEnemy = city.TopEnemyCity;
                    var targetScore = topEnemy != null ? topEnemy.ForceScore * CoreMethod.AI_Kingdom_AdjustRate(topEnemy.GetKingdom()) : 0;
                    var generals = city.GetGenerals().Where(g => g.Id != city.LeaderId)
                        .OrderBy(g => g.ForceScore);
                    foreach (var general in generals)
                    {
                        // A general leaves only if the city's remaining score times srcAdjust
                        // still exceeds its top enemy's threat times shouldGain; the first general
                        // who fails this ends that city's contribution.
                        if ((cityScore - general.ForceScore) * srcAdjust > targetScore * shouldGain)
                        {
                            forceGenerals.Add(general);
                            cityScore -= general.ForceScore;
                            // With a zero threat, the first general with a positive score already
                            // satisfies this, so one general can be enough.
                            if (forceGenerals.Sum(g => g.ForceScore) * srcAdjust >
                                (minAmount * shouldGain))
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (forceGenerals.Sum(g => g.ForceScore) * srcAdjust > (minAmount * shouldGain))
                    {
                        break;
                    }
                }

                var attackForce = forceGenerals.Sum(g => g.ForceScore);
                if (forceGenerals.Count > 0 && attackForce * srcAdjust > minAmount * shouldGain)
                {
                    Debug.Log($"{kingdom.Name} 考虑对空城 {targetCity.Name} 发起攻击!");
                    // possible = 0.4 + 0.1 × RateSmallToBig + 0.01 × PassYear: rate 2 in year 10
                    // gives 0.7.
                    var possible = 0.4f + GameDifficulty.RateSmallToBig * 0.1f + GameData.GetGamePlay().PassYear * 0.01f;
                    if (CoreMethod.AI_Kingdom_Possible(kingdom, possible))
                    {
                        var commander = forceGenerals.OrderByDescending(g => g.MilitaryScore).First();
                        var attacker = new BattleCorpsData(BattleSide.Attack, 0, 0, commander.Id, forceGenerals.Select(g => g.Id).ToArray());
                        var battleData = new BattleData(BattleSide.None, attacker, null, targetCity.Id);
                        battle = new Battle(battleData, false);
                        // With WinSide preset to Attack, FinalizeBattle in
                        // _kingdom_Battle_EmptyCity settles the battle without emulation.
                        battle.WinSide = BattleSide.Attack;
                    }
                }
            }

            return battle;
        }

        /// <summary>
        /// Plans an attack on a rival neighbouring city. Nothing happens in the first 3 months, and
        /// cities of non-AI kingdoms are skipped until Kingdom_GetAIWarSafeMonths has passed. For
        /// each candidate, generals are gathered from every own city, strongest first; the
        /// candidate with the highest margin, gathered force less the target's food- and
        /// difficulty-adjusted strength, wins if above 0. The commander's city must afford
        /// startCost in food and a chance roll must pass before the battle is built, the defender
        /// committing all its city's food and gold.
        /// </summary>
        internal static Battle Kingdom_AttackOtherKingdomCity(Kingdom kingdom)
        {
            var play = GameData.GetGamePlay();
            Battle battle = null;
            if (play.PassMonth <= 3)
            {
                return null;
            }

            var srcAdjust = CoreMethod.AI_Kingdom_AdjustRate(kingdom);
            var srcRevise = CoreMethod.AI_Kingdom_ReduceRate(kingdom);

            float shouldGain = 0.8f * srcRevise;

            // Drawn once per call between srcAdjust and 1 and applied to every candidate, so one
            // estimate shapes the whole comparison.
            var practicalArmyRate = GameMath.Rand(srcAdjust, 1f);

            var kingdomConnectedCityIds = new List<short>();
            foreach (var city in kingdom.GetCities())
            {
                kingdomConnectedCityIds.AddRange(city.ConnectedCityIds);
            }

            City targetCity = null;
            var attackForce = 0f;
            var forceGenerals = new List<General>();
            // Neighbours owned by another kingdom that KingdomLogic.IsAlliance with argument 1
            // does not report as allied.
            var hostileCities = kingdomConnectedCityIds.Distinct().Select(GameData.GetCityById)
                .Where(c => c.KingdomId != 0 && c.KingdomId != kingdom.Id && !KingdomLogic.IsAlliance(kingdom, c.GetKingdom(), 1));
            foreach (var candidateCity in hostileCities)
            {
                if (play.PassMonth <= Kingdom_GetAIWarSafeMonths() && !KingdomLogic.IsAI(candidateCity.GetKingdom()))
                {
                    continue;
                }

                var targetForceGenerals = new List<General>();
                var friendCities = kingdom.GetCities().OrderByDescending(c => c.ForceScore).ToArray();
                foreach (var friendCity in friendCities)
                {
                    var friendForce = friendCity.ForceScore;
                    var enemies = friendCity.GetConnectedCities()
                        .Where(c => c.KingdomId != kingdom.Id && c.KingdomId != 0 && c.Id != candidateCity.Id);
                    // Each own city guards against its strongest other hostile neighbour, the
                    // candidate excluded, scaled by that kingdom's adjust rate; zero when it has
                    // none.
                    var enemyForce = enemies.Count() == 0 ? 0 : 
                        enemies.Max(c => c.ForceScore * CoreMethod.AI_Kingdom_AdjustRate(c.GetKingdom()));
                    var friendGenerals = friendCity.GetGenerals().Where(g => g.Id != friendCity.LeaderId)
                        .OrderByDescending(g => g.ForceScore);
                    foreach (var general in friendGenerals)
                    {
                        var newSelfForce = friendForce - general.ForceScore;
                        // A general joins only if his city keeps a positive score that still beats
                        // that guard level by shouldGain, he leads more than 500 troops, and the
                        // group is not already above CoreMethod.Battle_CorpsMaxGenerals; the count
                        // test is inclusive, and Take trims the group to the maximum before the
                        // battle is built.
                        if (newSelfForce * practicalArmyRate > enemyForce * shouldGain && newSelfForce > 0 &&
                            general.Army > 500 &&
                            targetForceGenerals.Count <= CoreMethod.Battle_CorpsMaxGenerals(KingdomLogic.IsAI(candidateCity.GetKingdom())))
                        {
                            targetForceGenerals.Add(general);
                            friendForce -= general.ForceScore;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                var targetRequestFood = GameMath.Min(candidateCity.GetGenerals().Sum(g => g.Army), 10000);
                var targetMonthlyCost = CoreMethod.Battle_MonthlyArmyFood(targetRequestFood) * (2 / 3f);
                // targetRate weakens a target short of food: its need is two thirds of
                // Battle_MonthlyArmyFood for its armies, counted up to 10000 troops, and 300 food
                // against a 900 need gives 1/3.
                var targetRate = targetMonthlyCost > 0 && candidateCity.Food < targetMonthlyCost
                    ? candidateCity.Food / targetMonthlyCost
                    : 1;
                var targetPractical = CoreMethod.AI_Kingdom_AdjustRate(candidateCity.GetKingdom());
                var targetForceRate = candidateCity.ForceScore * targetRate * targetPractical;
                var hope = GameDifficulty.RateSmallToBig * 0.1f;
                
                // Defence margin: an AI target gets 0.9 − 0.005 × PassYear − hope ÷ 2, a player
                // target 1 − 0.01 × PassYear − hope, with hope = 0.1 × RateSmallToBig; at rate 2
                // in year 10 that is 0.75 and 0.7.
                var defendBase = KingdomLogic.IsAI(candidateCity.GetKingdom()) 
                    ? 0.9f - play.PassYear * 0.005f - hope / 2
                    : 1f - play.PassYear * 0.01f - hope;
                var shouldLose = defendBase * srcRevise;
                var forceRate = targetForceGenerals.Sum(g => g.ForceScore) * practicalArmyRate -
                                targetForceRate * shouldLose;
                // attackForce starts at 0, so a target is chosen only with a positive margin, and
                // ties keep the earlier one.
                if (forceRate > attackForce)
                {
                    attackForce = forceRate;
                    targetCity = candidateCity;
                    forceGenerals = targetForceGenerals;
                }
            }

            if (targetCity != null && forceGenerals.Count > 0)
            {
                var monthlyCost = CoreMethod.Battle_MonthlyArmyFood(forceGenerals.Sum(g => g.Army));
                // startCost is two thirds of a month's food for the whole group, scaled by
                // AI_Kingdom_ReduceRate; the commander's city must hold that much.
                var startCost = GameMath.Int(monthlyCost * (2 / 3f) * srcRevise);
                var commander = forceGenerals.OrderByDescending(g => g.MilitaryScore).First();
                var city = commander.GetCity();
                Debug.LogWarning(
                    $"{kingdom.Name} 准备对 {targetCity.Name} 发起攻击, 当前粮食{city.Food} 最低军粮{startCost}!");
                if (city.Food >= startCost)
                {
                    Debug.LogWarning($"{kingdom.Name} 考虑对 {targetCity.Name} 发起攻击!");
                    var possible = KingdomLogic.IsAI(targetCity.GetKingdom())
                        ? 0.3f + GameDifficulty.RateSmallToBig * 0.1f + play.PassYear * 0.01f
                        : 0.2f + GameDifficulty.RateSmallToBig * 0.1f + play.PassYear * 0.01f;
                    if (CoreMethod.AI_Kingdom_Possible(kingdom, possible))
                    {
                        var generals =
                            forceGenerals.OrderByDescending(g => g.ForceScore)
                                .Take(CoreMethod.Battle_CorpsMaxGenerals(KingdomLogic.IsAI(targetCity.GetKingdom())))
                                .ToArray();
                        // The corps takes a full month's food if the city has it, otherwise the
                        // larger of startCost and all but 200, plus half the city's gold up to
                        // 200.
                        var foodApply = city.Food >= monthlyCost ? monthlyCost : GameMath.Max(startCost, city.Food - 200);
                        var goldApply = Math.Min(city.Gold / 2, 200);
                        var attacker = new BattleCorpsData(BattleSide.Attack, foodApply, goldApply, commander.Id,
                            generals.Select(g => g.Id).ToArray());
                        var defenderLeader = targetCity.GetLeader();
                        var defenderGenerals = targetCity.TopGenerals;
                        var food = targetCity.Food;
                        var gold = targetCity.Gold;

                        var defender = new BattleCorpsData(BattleSide.Defence, food, gold, defenderLeader.Id,
                            defenderGenerals.Select(g => g.Id).ToArray());
                        var playerKingdom = GameData.GetGamePlay().PlayerKingdom;
                        // PlayerSide Defence marks battles the player must fight;
                        // _kingdom_Battle_OtherCity reads it to skip emulation.
                        var battleData = new BattleData(playerKingdom.HasCity(targetCity) ? BattleSide.Defence : BattleSide.None, attacker, defender, targetCity.Id);
                        battle = new Battle(battleData, false);
                    }
                }
            }

            return battle;
        }

        /// <summary>
        /// Resolves an AI battle without play. Each side's strength is its generals' summed
        /// ForceScore times AI_Kingdom_AdjustRate, times a food factor below 1 when the corps holds
        /// less than two thirds of a month's food scaled by its ReduceRate. The defence wins unless
        /// the attacking strength exceeds the defending one times a draw from 1.1–1.3. Losses,
        /// experience, supplies, spoils, captures and retreats then follow from the result.
        /// </summary>
        internal static void Kingdom_EmulateBattle(Battle battle)
        {
            var attackRate = CoreMethod.AI_Kingdom_AdjustRate(battle.SourceKingdom);
            var defenderRate = CoreMethod.AI_Kingdom_AdjustRate(battle.TargetKingdom);

            var attackRevise = CoreMethod.AI_Kingdom_ReduceRate(battle.SourceKingdom);
            var defenderRevise = CoreMethod.AI_Kingdom_ReduceRate(battle.TargetKingdom);

            var attackForce = battle.AttackCorps.AllArmies.Sum(g => g.General.Data.ForceScore) * attackRate;
            var defendForce = battle.DefendCorps.AllArmies.Sum(g => g.General.Data.ForceScore) * defenderRate;
            var attackRequestFood = CoreMethod.Battle_MonthlyArmyFood(battle.AttackCorps.TotalArmy) * (2 / 3f) *
                                    attackRevise;
            var attackFoodRate = attackRequestFood > 0 && battle.AttackCorps.Food < attackRequestFood
                ? battle.AttackCorps.Food / attackRequestFood
                : 1;
            var defenderRequestFood = CoreMethod.Battle_MonthlyArmyFood(battle.DefendCorps.TotalArmy) * (2 / 3f) * defenderRevise;
            var defenderFoodRate = defenderRequestFood > 0 && battle.DefendCorps.Food < defenderRequestFood
                ? battle.DefendCorps.Food / defenderRequestFood
                : 1;

            // Example: 1200 against 1000, both fully fed: the attacking side wins only if the draw
            // is below 1.2.
            battle.WinSide = attackForce * attackFoodRate > defendForce * defenderFoodRate * GameMath.Rand(1.1f, 1.3f)
                ? BattleSide.Attack
                : BattleSide.Defence;
            Debug.Log(
                $"Attack Force:{attackForce} Attack Food Rate:{attackFoodRate} Attack Adjust Rate: {attackRate} <=> Defence Force: {defendForce} Defence Food Rate:{defenderFoodRate} Defence Adjust Rate: {defenderRate}");

            var oldAttackArmyCount = battle.AttackCorps.TotalArmy;
            var oldDefendArmyCount = battle.DefendCorps.TotalArmy;
            // 计算败北伤亡
            foreach (var general in battle.AttackCorps.Generals)
            {
                // Winners keep 11–50 percent of each general's troops and losers 0–10; 1000 troops
                // become 110–500 or 0–100.
                general.Army = general.Army * (battle.WinSide == BattleSide.Attack ? GameMath.Rand(11, 50) : GameMath.Rand(0, 10)) /
                               100;
            }

            foreach (var general in battle.DefendCorps.Generals)
            {
                general.Army = general.Army * (battle.WinSide == BattleSide.Defence ? GameMath.Rand(11, 50) : GameMath.Rand(0, 10)) /
                               100;
            }

            // 增加武将经验
            var levelRate = 1 + GameData.GetGamePlay().PassYear / (10f * GameDifficulty.RateBigToSmall);
            var defenderDeadCount = oldDefendArmyCount - battle.DefendCorps.TotalArmy;
            foreach (var general in battle.AttackCorps.Generals)
            {
                // Each general gets an even share of the enemy's losses, scaled by (Force +
                // Intelligence) ÷ 100 and levelRate = 1 + PassYear ÷ (10 × RateBigToSmall).
                // Example: 900 enemy dead, 3 generals, Force plus Intelligence 150 and levelRate
                // 1.5 give 300 × 1.5 × 1.5 = 675.
                var exp = GameMath.Int((float)defenderDeadCount / battle.AttackCorps.Generals.Length * (general.Force + general.Intelligence) / 100f * levelRate);
                CoreMethod.General_GetExperience(general.Data, exp);
            }

            var attackerDeadCount = oldAttackArmyCount - battle.AttackCorps.TotalArmy;
            foreach (var general in battle.DefendCorps.Generals)
            {
                var exp = GameMath.Int((float)attackerDeadCount / battle.DefendCorps.Generals.Length * (general.Force + general.Intelligence) / 100f * levelRate);
                CoreMethod.General_GetExperience(general.Data, exp);
            }

            // battle.Turn is set to an even number from 20 to 60; the costs below are driven by
            // battle.Date.
            battle.Turn = (short)(GameMath.Rand(10, 30) * 2);
            // srcRevise scales the costs by difficulty: 100 percent at rate 1, 80 at rate 2, 60 at
            // rate 3.
            var srcRevise = 100 - 20 * (GameDifficulty.RateSmallToBig - 1);
            // Food spent is the daily need of the average of troops before and after, times Date,
            // times srcRevise percent, with the stock kept at 0 or above; gold loses Date ÷ 30 of
            // itself, at most all of it, scaled the same way.
            battle.DefendCorps.Food = GameMath.Clamp(
                battle.DefendCorps.Food -
                CoreMethod.Battle_DailyArmyFood((oldDefendArmyCount + battle.DefendCorps.TotalArmy) / 2) *
                battle.Date * srcRevise / 100,
                0, 99999);
            battle.DefendCorps.Gold = battle.DefendCorps.Gold - GameMath.Clamp(
                battle.DefendCorps.Gold * battle.Date / 30, 0, battle.DefendCorps.Gold) * srcRevise / 100;
            battle.AttackCorps.Food = GameMath.Clamp(
                battle.AttackCorps.Food - CoreMethod.Battle_DailyArmyFood(
                    (oldAttackArmyCount + battle.AttackCorps.TotalArmy) / 2) * battle.Date * srcRevise / 100, 0,
                99999);
            battle.AttackCorps.Gold = battle.AttackCorps.Gold - GameMath.Clamp(
                battle.AttackCorps.Gold * battle.Date / 30, 0, battle.AttackCorps.Gold) * srcRevise / 100;

            // 胜利方占有大部分金钱和粮食
            if (battle.WinSide == BattleSide.Attack)
            {
                // A winning attacking side takes 30–50 percent of the defender's remaining gold
                // and food; winning defenders take only 10–30 percent of the other side's.
                var lostGold = battle.DefendCorps.Gold * GameMath.Rand(30, 50) / 100;
                battle.DefendCorps.Gold -= lostGold;
                battle.AttackCorps.Gold += lostGold;
                var lostFood = battle.DefendCorps.Food * GameMath.Rand(30, 50) / 100;
                battle.DefendCorps.Food -= lostFood;
                battle.AttackCorps.Food += lostFood;
            }
            else
            {
                var lostGold = battle.AttackCorps.Gold * GameMath.Rand(10, 30) / 100;
                battle.AttackCorps.Gold -= lostGold;
                battle.DefendCorps.Gold += lostGold;
                var lostFood = battle.AttackCorps.Food * GameMath.Rand(10, 30) / 100;
                battle.AttackCorps.Food -= lostFood;
                battle.DefendCorps.Food += lostFood;
            }

            // 捕获战败方
            var availableGenerals = battle.WinSide == BattleSide.Attack ? battle.DefendCorps.AllArmies : battle.AttackCorps.AllArmies;
            foreach (var generalBattleArmy in availableGenerals)
            {
                // The losing side's king is never captured; each other general is taken on a roll
                // of 100 − max(Force, Intelligence) against 1000, e.g. 20 for a max of 80.
                if (generalBattleArmy.General.Equals(generalBattleArmy.General.Data.GetKingdom().GetKing()))
                {
                    continue;
                }

                if (GameMath.Rate(100 - GameMath.Max(generalBattleArmy.General.Force, generalBattleArmy.General.Intelligence), 1000))
                {
                        generalBattleArmy.Capture();
                }
            }

            // 撤退
            if (battle.WinSide == BattleSide.Defence)
            {
                // The losing attacking corps returns to its source city; losing defenders move to
                // CoreMethod.Battle_GetBestRetreatCity, or are dismissed when it finds none.
                battle.AttackCorps.Flee(battle.SourceCity);
            }
            else
            {
                var city = CoreMethod.Battle_GetBestRetreatCity(battle.TargetCity);
                if (city != null)
                {
                    battle.DefendCorps.Flee(city);
                }
                else
                {
                    battle.DefendCorps.Dismiss();
                }
            }
        }

        /// <summary>
        /// Months at game start during which AI kingdoms leave cities of non-AI kingdoms alone: 12,
        /// or 6 above Pawn, or 3 above General; the General test comes first, so it wins when both
        /// hold.
        /// </summary>
        private static int Kingdom_GetAIWarSafeMonths()
        {
            var months = 12;
            if (GameDifficulty.HigherThanGeneral)
            {
                months = 3;
            }
            else if (GameDifficulty.HigherThanPawn)
            {
                months = 6;
            }

            return months;
        }
        #endregion
    }
}
