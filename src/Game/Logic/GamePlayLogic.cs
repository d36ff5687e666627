/*
 * Drives the monthly turn cycle. StartMonth fires YearStart in month 1, clears the month's
 * attacked-city list, then runs the EveryMonth handlers in the order the static constructor adds
 * them. Each handler appends to one shared event list, which is returned as an array. NextMonth
 * advances the calendar separately. StartGenerals brings generals into play by their start method,
 * HandleDiplomacy counts down treaties, and CheckAndAdapt repairs city leaders and ends kingdoms
 * left without cities. NewGame sets up the player's kingdom before the difficulty adjustments are
 * applied.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Data;
using Game.Core;

namespace Game.Logic
{
    public static class GamePlayLogic
    {
        /// <summary>
        /// 开始新的一年
        /// </summary>
        public static event MainInterface YearStart;

        /// <summary>
        /// 开始新的一个月
        /// </summary>
        public static event MainInterface EveryMonth;

        /// <summary>
        /// Handlers return nothing; they report only by adding to the shared event list.
        /// </summary>
        public delegate void MainInterface(GamePlay play, List<GameEvent> events);

        /// <summary>
        /// Subscription order is call order. Generals enter before treaties count down, and task
        /// updates run last, after StartGenerals may have added a search task this month.
        /// </summary>
        static GamePlayLogic()
        {
            EveryMonth += StartGenerals;
            EveryMonth += HandleDiplomacy;
            EveryMonth += GameEventLogic.GetMonthEvents;
            EveryMonth += SkillLogic.ApplySkillMonthly;
            EveryMonth += EquipmentLogic.GenerateMysticalEquipmentEvent;
            EveryMonth += SpecialEventLogic.HandleSpecialEvents;
            EveryMonth += SpecialGeneralLogic.ApplyMonthly;
            EveryMonth += GameTaskLogic.UpdateTasks;
        }

        /// <summary>
        /// Only scenario fields and difficulty are set here. Year starts at the scenario's start
        /// year, and every other field keeps whatever GamePlay's own initializer gives it.
        /// </summary>
        public static GamePlay StartPlay(GameScenario scenario, Difficulty difficulty)
        {
            return new GamePlay()
                            {
                                ScenarioId = scenario.Id,
                                ScenarioName = scenario.Name,
                                StartYear = scenario.StartYear,
                                Year = scenario.StartYear,
                                Difficulty = difficulty
                            };
        }

        public static GameEvent[] StartMonth(this GamePlay play)
        {
            var events = new List<GameEvent>();
            // YearStart runs only in month 1 with a subscriber present, and always before the
            // attacked-city list is cleared and before the monthly handlers.
            if (play.Month == 1 && YearStart != null)
                YearStart(play, events);
            play.CurrentMonthAttackCityIDs.Clear();

            if (EveryMonth != null)
                EveryMonth(play, events);
            return events.ToArray();
        }

        public static void NextMonth(this GamePlay play)
        {
            // Month 12 rolls over to month 1 of the next year, e.g. 12/184 becomes 1/185.
            play.Month++;
            if (play.Month > 12)
            {
                play.Month = 1;
                play.Year += 1;
            }
        }

        public static Season GetSeason(this GamePlay play)
        {
            // Months 12, 1 and 2, and any value outside 1 to 12, fall through to Winter.
            var season = Season.Winter;
            if (play.Month >= 3 && play.Month <= 5)
            {
                season = Season.Spring;
            }
            else if (play.Month >= 6 && play.Month <= 8)
            {
                season = Season.Summer;
            }
            else if (play.Month >= 9 && play.Month <= 11)
            {
                season = Season.Fall;
            }
            return season;
        }

        /// <summary>
        /// 让满足条件的武将登场
        /// </summary>
        /// <param name="play"></param>
        /// <param name="events"></param>
        private static void StartGenerals(GamePlay play, List<GameEvent> events)
        {
            foreach (var g in GameData.GetActiveGenerals())
            {
                // Only generals still at None or waiting at Started are considered; any other
                // status, such as Employed or Dismissed, is skipped.
                if (g.Status != GeneralStatus.None && g.Status != GeneralStatus.Started) continue;
                // A general whose start year is still ahead is passed over, and the check repeats
                // every month.
                if (play.Year < g.StartYear) continue;
                // Initialize runs only in a general's first qualifying month, while his status is
                // still None.
                if (g.Status == GeneralStatus.None)
                    SpecialGeneralLogic.Initialize(g);
                switch (g.StartMethod)
                {
                    case GeneralStartMethod.Folllow:
                        // Follow may or may not employ the general. The event is reported only
                        // when his status ends as Employed.
                        var general = GameData.GetGeneralById(g.StartRelatedId);
                        GeneralLogic.Follow(g, general);
                        var city = general.GetCity();

                        if (g.Status == GeneralStatus.Employed)
                        {
                            events.Add(new GameEvent(GameEventType.Employment, "武将出仕")
                                           {
                                               Reporter = g,
                                               RelatedCities = new[] { city },
                                               Description = string.IsNullOrEmpty(g.Comment)
                                                                 ? string.Format("{0}愿追随{1},成为{2}的一员",
                                                                                 GameUI.Success(g.Name),
                                                                                 GameUI.Warning(general.Name),
                                                                                 GameUI.Warning(city.GetKingdom().Name))
                                                                 : GameUI.Success(g.Comment)
                                           });
                        }
                        break;
                    case GeneralStartMethod.Join:
                        var targetKingdom = GameData.GetKingdomById(g.StartRelatedId);
                        // An extinct target dismisses the general. An AI target takes him through
                        // its king. A player-run target leaves him Started, so he is checked again
                        // next month.
                        if (targetKingdom.Status == KingdomStatus.Extinct)
                        {
                            g.Status = GeneralStatus.Dismissed;
                        }
                        else if (targetKingdom.IsAI())
                        {
                            GeneralLogic.Follow(g, targetKingdom.GetKing());
                            if (g.Status == GeneralStatus.Employed)
                            {
                                events.Add(new GameEvent(GameEventType.Employment, "武将投靠")
                                               {
                                                   Reporter = g,
                                                   Description = string.Format("{0}投靠{1}助其成就霸业!", GameUI.Success(g.Name),
                                                                               GameUI.Warning(targetKingdom.Name))
                                               });
                            }
                        }
                        else
                        {
                            g.Status = GeneralStatus.Started;
                        }
                        break;
                    case GeneralStartMethod.Persuade:
                        var persuadedGeneral = GameData.GetGeneralById(g.StartRelatedId);
                        // Status is set first. Follow then runs only if the related general is
                        // employed in an AI kingdom; otherwise a living related general leaves him
                        // Started for later months.
                        if (persuadedGeneral.Status == GeneralStatus.Dead)
                        {
                            g.Status = GeneralStatus.Dismissed;
                        }
                        else
                        {
                            g.Status = GeneralStatus.Started;
                        }
                        if (persuadedGeneral.Status == GeneralStatus.Employed && persuadedGeneral.GetKingdom().IsAI())
                        {
                            GeneralLogic.Follow(g, persuadedGeneral);
                            if (g.Status == GeneralStatus.Employed)
                            {
                                events.Add(new GameEvent(GameEventType.Employment, "武将出仕")
                                                {
                                                    Reporter = g,
                                                    Description =
                                                        string.Format("{0}感念{1}知遇之恩,加入{2}", GameUI.Success(g.Name),
                                                                      GameUI.Warning(persuadedGeneral.Name),
                                                                      GameUI.Warning(persuadedGeneral.GetKingdom().Name))
                                                });
                            }
                        }
                        break;
                    case GeneralStartMethod.Special:
                        // Special and BattleField starts act only while status is None. Once set
                        // to Started, later months pass over him here unchanged.
                        if (g.Status == GeneralStatus.None)
                        {
                            // Puts the general in a random city drawn from all cities and
                            // announces which one.
                            var targetCity = GameMath.RandomItem(GameData.GetAllCities());
                            g.MoveToCity(targetCity);
                            g.Status = GeneralStatus.Started;
                            var description = string.Format("传闻有神秘武将出没在{0}附近,在寻求乱世中的明君!",
                                                            GameUI.Warning(targetCity.Name));
                            events.Add(new GameEvent(GameEventType.MysticalGeneral, "神秘武将") { Description = description });

                        }
                        break;
                    case GeneralStartMethod.BattleField:
                        if (g.Status == GeneralStatus.None)
                        {
                            g.Status = GeneralStatus.Started;
                            var heroStr = GameUI.Success(g.Sex.GetDescription() + "豪杰");
                            var description = string.Format(
                                "传言在战场山林之中出现了神秘的{0}|具有经天纬地之才，只有{1}才能寻觅他的踪迹!", heroStr,
                                GameUI.Warning("明君"));
                            events.Add(new GameEvent(GameEventType.BattleHero, "战场英雄") { Description = description });
                            // The search task ends three months after the current month by
                            // YearMonth addition, e.g. 11/190 plus 3 gives 2/191. RelatedCityId is
                            // set to 0 and the reward gains the general.
                            var task = new GameTask(string.Format("寻觅{0}!", heroStr), TaskType.SearchGeneral,
                                                    play.CurrentYearMonth)
                                               {
                                                   EndTime = play.CurrentYearMonth + 3,
                                                   RelatedCityId = 0,
                                                   RelatedGeneralId = g.Id,
                                                   Reward = TaskReward.GainGeneral,
                                                   StartComment = description,
                                                   SuccessComment = string.Format("吾愿与将军一起出生入死，拯救天下苍生！"),
                                                   FailComment = string.Format("{0}已然离去，消失在茫茫山林之中！", heroStr),

                                               };
                            play.Tasks.Add(task);

                        }
                        break;
                    case GeneralStartMethod.Any:
                        // An Any start only marks the general Started, in each month he qualifies.
                        g.Status = GeneralStatus.Started;
                        break;
                }
            }
        }

        /// <summary>
        /// 减少协议的时间
        /// </summary>
        /// <param name="play"></param>
        /// <param name="events"></param>
        private static void HandleDiplomacy(GamePlay play, List<GameEvent> events)
        {
            foreach (var kingdom in GameData.GetAllKingdoms())
            {
                foreach (var d in kingdom.Diplomacies)
                {
                    // Every treaty loses one month, and entries at 0 or below are dropped, so a
                    // treaty with LeftMonths 1 ends this month. Filtering into a new list after
                    // the loop avoids changing the list while it is enumerated.
                    d.LeftMonths -= 1;
                }
                kingdom.Diplomacies = kingdom.Diplomacies.Where(d => d.LeftMonths > 0).ToList();
            }
        }

        /// <summary>
        /// 检查所有事情并加以调整。
        /// - 没有城相关的调整
        /// - 有多余的城主进行设置
        /// - 没有城主的设置
        /// - 灭亡了的势力
        /// </summary>
        /// <param name="play"></param>
        public static void CheckAndAdapt(this GamePlay play)
        {
            // Every city goes through TryEmpty before any leader is checked in the second loop.
            foreach (var city in GameData.GetAllCities())
            {
                city.TryEmpty();
            }
            foreach (var city in GameData.GetAllCities())
            {
                var leader = city.GetLeader();
                var kingdom = city.GetKingdom();
                // A leader is reassigned when the current one is stationed in another city, or
                // when an owned city has none.
                if ((leader != null && leader.CityId != city.Id) ||
                    (kingdom != null && leader == null))
                {
                    city.AutoAssignLeader();
                }
                if (kingdom != null && kingdom.GetKing().Form == GeneralForm.Boss)
                {
                    //老板不需要考虑城的资源
                    city.FullFill();
                }
            }
            //灭亡了的势力
            foreach (var k in GameData.GetAllActiveKingdoms())
            {
                // Extinction is checked only after leaders are fixed. A kingdom with no cities is
                // ended with null passed as the other kingdom.
                if (k.GetCities().Length == 0)
                {
                    KingdomLogic.ExtinctBy(k, null);
                }
            }
        }

        /// <summary>
        /// 新游戏，选取武将，分配随机城。
        /// </summary>
        /// <param name="play"></param>
        public static void NewGame(this GamePlay play, Kingdom playerKingdom)
        {
            // With no kingdom chosen, a random start is made, using the customized general as king
            // when one is set.
            if (playerKingdom != null)
            {
                play.PlayerKingdom = playerKingdom;
            }
            else
            {
                StartWithRandomKingdom(play, CustomGeneralLogic.CustomizedGeneral);
            }
            // Both paths set ambition to 60 and then apply difficulty settings, so PlayerKingdom
            // must exist by this point.
            play.PlayerKingdom.Ambitious = 60;
            AdjustGamePlayByDifficulty();
        }

        public static void StartWithRandomKingdom(this GamePlay play, General customKing = null)
        {
            // The candidates are generals who are neither employed nor advanced. The list is
            // local, so removing from it only changes who can be drawn below.
            var generals = GameData.GetAllGenerals().Where(g => g.Status != GeneralStatus.Employed && !g.IsAdvanced).ToList();
            var randomGeneral = customKing == null ? GameMath.RandomItem(generals) : customKing;
            // A custom king is added to GameData. A drawn king is removed from the pool so he
            // cannot also be picked as a follower.
            if (customKing != null)
            {
                GameData.AddGeneral(randomGeneral);
            }
            else
            {
                generals.Remove(randomGeneral);
            }
            // The capital is drawn from cities with KingdomId 0.
            var cities = GameData.GetAllCities().Where(c => c.KingdomId == 0);
            var city = GameMath.RandomItem(cities);
            play.PlayerKingdom = CoreMethod.Kingdom_Create(randomGeneral, city);
            // Two more generals are drawn, reset with 12, employed in the capital and given an
            // Army of 1000. Each is removed after drawing, so none repeats.
            for (int i = 0; i < 2; i++)
            {
                var g = GameMath.RandomItem(generals);
                generals.Remove(g);
                g.Reset(12);
                g.Status = GeneralStatus.Employed;
                g.CityId = city.Id;
                g.Army = 1000;
            }
        }

        /// <summary>
        /// 配置不同难度下的起始资源
        /// </summary>
        private static void AdjustGamePlayByDifficulty()
        {
            // This only applies when GameDifficulty.HigherThanGeneral is true; otherwise starting
            // resources and loyalty are left as loaded.
            if (GameDifficulty.HigherThanGeneral)
            {
                // 无势力的城清空金钱和粮食
                foreach (var c in GameData.GetAllCities().Where(c => c.KingdomId == 0))
                {
                    c.Gold = 0;
                    c.Food = 0;
                }
                // 提高智勇双全武将的忠诚度
                foreach (var g in GameData.GetActiveGenerals().Where(c => c.IsSuper))
                {
                    // Only loyalty under 80 is raised, to GameMath.Rand(80, 90), so a higher
                    // loyalty is never lowered.
                    if (g.Loyal < 80)
                    {
                        g.Loyal = GameMath.Rand(80, 90);
                    }
                }
            }
        }



    }
}
