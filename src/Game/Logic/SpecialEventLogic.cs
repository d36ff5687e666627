/*
 * Adds scripted story events to a turn's event list and applies their effects to the shared game
 * data. HandleSpecialEvents is the single entry point. It always runs the governor defection,
 * custom-ruler trial and city adventure handlers. The rival-kingdom, emperor-rescue, rebel-ruler
 * and beauty-uprising handlers run only when GameInstance.SpecialGeneral is set. Each handler
 * reads the current GamePlay and the kingdom, city and general records from GameData, then changes
 * them directly: it creates kingdoms, moves cities, alters generals and adds tasks to play.Tasks.
 * It returns announcement events, or null or an empty array when nothing fires.
 */
#region Using

using Game.Core;
using Game.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Game.Logic
{
    /// <summary>
    /// 剧情自定义事件逻辑
    /// </summary>
    public static class SpecialEventLogic
    {
        /// <summary>
        /// Fixed general ids looked up through GameData.GetGeneralById by the handlers below; each
        /// handler quietly does nothing or returns null when its general is absent.
        /// </summary>
        private const int GENERAL_MU = 998;
        private const int GENERAL_HAN = 997;
        private const int GENERAL_HUI = 994;
        private const int GENERAL_QIU = 995;
        private const int GENERAL_AI = 993;

        #region Helper

        /// <summary>
        /// 处理剧情自定义事件
        /// </summary>
        /// <param name="play"></param>
        /// <param name="events"></param>
        public static void HandleSpecialEvents(GamePlay play, List<GameEvent> events)
        {
            // Defections run first, so later handlers in the same turn see cities that have
            // already changed owner or become new kingdoms.
            var betrayEvents = HandleLeaderBetrayEvent();
            if (betrayEvents != null)
            {
                events.AddRange(betrayEvents);
            }
            events.AddRange(HandleCustomKingTrainingEvent(play));
            events.AddRange(HandleAdventureEvent(play));
            // The handlers above run in every game; the four below are gated on the
            // special-general setting.
            if (!GameInstance.SpecialGeneral)
            {
                return;
            }
            var targetEvent = HandlePlayTargetKingdomEvent();
            if (targetEvent != null)
            {
                events.Add(targetEvent);
            }
            var returnEvent = HandlePlayEmperorReturnEvent();
            if (returnEvent != null)
            {
                events.Add(returnEvent);
            }
            var chaoEvent = HandlePlayChaoEvent();
            if (chaoEvent != null)
            {
                events.Add(chaoEvent);
            }
            // HandleBeautyRaiseEvent returns null when its general is missing and an empty array
            // otherwise, so the null check is required before AddRange.
            var beautyEvents = HandleBeautyRaiseEvent();
            if (beautyEvents != null)
            {
                events.AddRange(beautyEvents);
            }
        }

        /// <summary>
        /// 敌对势力 - 刘超事件
        /// </summary>
        /// <returns></returns>
        private static GameEvent HandlePlayChaoEvent()
        {
            GameEvent ironHorseEvent = null;
            GamePlay play = GameData.GetGamePlay();
            // Becomes more likely as years pass beyond the tenth; at higher difficulty the later
            // check lets the event proceed even when this roll fails.
            bool needRate = GameMath.Rate(play.PassYear - 10, 50);
            // The first active kingdom is compared with the player's kingdom, so the event only
            // targets a player who is that kingdom.
            Kingdom wei = GameData.GetAllActiveKingdoms().First();
            General chao = GameData.GetGeneralById(999);
            if (chao == null)
            {
                return null;
            }
            // True when an employed Boss-form general already exists, and in that case the event
            // is aborted below.
            bool hasBoss = (from g in GameData.GetActiveGenerals() where g.Status == GeneralStatus.Employed && g.Form == GeneralForm.Boss select g).Any();
            // These are the fallen generals to be revived, excluding bosses. The status value
            // times 10000 dominates the sort key, so generals are grouped by status, and within a
            // group a higher Score sorts first. For example, scores 300 and 100 in the same status
            // give keys ending …9700 and …9900, so the 300 general comes first.
            var sortedGenerals = from g in GameData.GetAllGenerals() where g.Form != GeneralForm.Boss && (g.Status == GeneralStatus.Dead || g.Status == GeneralStatus.Dismissed) orderby ((int)g.Status * 10000 - g.Score) select g;
            // Candidate starting cities are those owned by no kingdom (KingdomId 0).
            var frontCities = from c in GameData.GetAllCities() where c.KingdomId == 0 select c;
            if (!needRate && !GameDifficulty.HigherThanGeneral)
            {
                return null;
            }
            int rate = CoreMethod.Kingdom_GetDominationRate(play.PlayerKingdom);
            // Aborts unless enough generals have fallen. With 59 or more the event proceeds
            // regardless of domination. With 19 to 58 it proceeds only while the player's
            // domination rate is below 150. Below 19 it never proceeds.
            if ((rate >= 150 || sortedGenerals.Count() < 19) && sortedGenerals.Count() < 59)
            {
                return null;
            }
            if (wei != play.PlayerKingdom || chao.IsKing || hasBoss || frontCities.Count() < 1)
            {
                return null;
            }
            City newCity = GameMath.RandomItem(frontCities);
            General[] ghosts = sortedGenerals.ToArray();
            // A general who leads a city is detached and a replacement leader is assigned before
            // he founds the new kingdom, so his old city is not left leaderless.
            if (chao.IsLeader)
            {
                var oriCity = chao.GetCity();
                chao.CityId = 0;
                CityLogic.AutoAssignLeader(oriCity);
            }
            // If kingdom creation fails, nothing has been altered yet except the leader
            // reassignment above, and no event is produced.
            Kingdom newKingdom = CoreMethod.Kingdom_Create(chao, newCity);
            if (newKingdom == null)
            {
                return null;
            }
            GeneralLogic.AlterToBoss(chao);
            // Every fallen general is moved into the new capital as a ghost; ghost-form leaders
            // are later exempt from the defection roll.
            foreach (var g in ghosts)
            {
                g.CityId = newCity.Id;
                GeneralLogic.AlterToGhost(g);
            }
            // The new capital is filled and fully developed so the revived army starts at full
            // strength.
            CityLogic.FullFill(newCity);
            CityLogic.FullDevelop(newCity);
            var description = string.Format("在{0}的残暴统治下，生灵涂炭，民不聊生! |神秘的君主重新召唤逝去的英雄，在{1}举出义旗|一场拯救中华大地的决战就此拉开序幕！", GameUI.Danger(play.PlayerKingdom.Name), GameUI.Warning(newCity.Name));
            ironHorseEvent = new GameEvent(GameEventType.Play_Chao, "公侯将相 宁有种乎!?")
            {
                Reporter = chao,
                RelatedCities = new[] { newCity },
                Description = description
            };
            return ironHorseEvent;
        }

        /// <summary>
        /// 敌对势力事件
        /// </summary>
        /// <returns></returns>
        private static GameEvent HandlePlayTargetKingdomEvent()
        {
            GameEvent targetEvent = null;
            GamePlay play = GameData.GetGamePlay();
            Kingdom wei = GameData.GetAllActiveKingdoms().First();
            int rate = CoreMethod.Kingdom_GetDominationRate(play.PlayerKingdom);
            General emperor = GameData.GetGeneralById(GENERAL_HAN);
            // Activates only when three things hold. General 997 is not serving the player. It is
            // within the first ten years or the player's domination rate is at most 100. The
            // player is the first active kingdom and holds at least a third of all cities, using
            // integer division (50 cities need 16). When this does not hold, the else branch tears
            // the state down.
            if (!GeneralLogic.IsEmployedInKingdom(emperor, play.PlayerKingdom) && (play.PassYear <= 10 || rate <= 100) && (wei == play.PlayerKingdom && wei.GetCities().Length >= GameData.GetAllCities().Length / 3))
            {
                // The announcement is produced only on the turn the target is first set; the
                // penalties below repeat every turn the condition holds.
                if (play.TargetKingdomId == 0)
                {
                    play.TargetKingdomId = wei.Id;
                    var description = string.Format("公元{0}年，{1}自恃武力强盛，悍然篡汉自立|天下英雄为保卫汉室江山再次聚集，与汉贼势不两立！", GameUI.Warning(play.Year), GameUI.Danger(play.PlayerKingdom.Name));
                    targetEvent = new GameEvent(GameEventType.Play_TargetKingdom, "汉贼不两立!")
                    {
                        Description = description
                    };
                }
                var aiKingdoms = GameData.GetAllActiveKingdoms().Where(KingdomLogic.IsAI).ToArray();
                // All AI kingdoms are allied against the player while the target is active.
                KingdomLogic.MakeAlliances(aiKingdoms);
                var playerCityIds = from c in wei.GetCities() select c.Id;
                // Dismissed generals sitting in the player's cities are sent roaming, so the
                // player cannot recruit them.
                var movedOutGenerals = from g in GameData.GetActiveGenerals() where g.Status == GeneralStatus.Dismissed && playerCityIds.Contains(g.CityId) select g;
                foreach (var g in movedOutGenerals)
                {
                    GeneralLogic.RoamCity(g);
                }
                var nonKingGenerals = from g in wei.GetGenerals() where !g.IsKing select g;
                foreach (var g in nonKingGenerals)
                {
                    // Non-king generals lose one loyalty point on a roll whose first argument
                    // grows as their morality falls, for example 40 at morality 50.
                    if (GameMath.Rate(90 - g.Morality, 100))
                    {
                        g.Loyal--;
                    }
                }
                foreach (var c in wei.GetCities())
                {
                    // Each player city's rule drops by a random percentage of up to (100 − leader
                    // morality) / 10, for example up to 4 percent under a leader with morality 60.
                    c.Rule = GameMath.UpdateByPercent((c.Rule), -GameMath.Rand(0, (100 - c.GetLeader().Morality) / 10));
                }
                // Every employed general outside the player's cities gains experience each turn. A
                // general with 90/80/70 force, intelligence and morality has level 240 / 30 = 8
                // and gains 800.
                var frontMonsters = from g in GameData.GetActiveGenerals() where g.Status == GeneralStatus.Employed && !playerCityIds.Contains(g.CityId) select g;
                foreach (var g in frontMonsters)
                {
                    var level = (g.Force + g.Intelligence + g.Morality) / 30;
                    int experience = level * 100;
                    CoreMethod.General_GetExperience(g, experience);
                }
            }
            else
            {
                // A target that was set is reset and the AI alliances made against it are
                // removed, once, on the first turn the condition fails.
                if (play.TargetKingdomId > 0)
                {
                    play.TargetKingdomId = 0;
                    var aiKingdoms = GameData.GetAllActiveKingdoms().Where(KingdomLogic.IsAI).ToArray();
                    KingdomLogic.RemoveAlliances(aiKingdoms);
                }
            }
            return targetEvent;
        }

        /// <summary>
        /// 献帝还京事件
        /// </summary>
        /// <returns></returns>
        private static GameEvent HandlePlayEmperorReturnEvent()
        {
            GameEvent returnEvent = null;
            GamePlay play = GameData.GetGamePlay();
            Kingdom shu = play.PlayerKingdom;
            General emperor = GameData.GetGeneralById(GENERAL_HAN);
            if (emperor == null)
            {
                return null;
            }
            // Chooses the strongest enemy city, by ForceScore, that borders the player's
            // territory; the result is null when no enemy city touches the player.
            City runCity = (from c in GameData.GetAllCities()
                            where c.KingdomId != shu.Id && c.KingdomId > 0
                                && c.GetConnectedCities().Any(cc => cc.KingdomId == shu.Id)
                            orderby c.ForceScore descending
                            select c).FirstOrDefault();
            // The reporter must be a non-king of the player's kingdom with intelligence and
            // morality both at least 80.
            General someone = (from g in shu.GetGenerals() where !g.IsKing && g.Intelligence >= 80 && g.Morality >= 80 select g).FirstOrDefault();
            // Operator precedence groups this as (targeted and a 25% roll) or debug mode, so debug
            // mode bypasses both the target check and the roll.
            if (KingdomLogic.IsTarget(shu) && GameMath.Percentage(0.25f) || GameInstance.DebugMode)
            {
                // Requiring the emperor to be Idle and then setting him to Started keeps the
                // rescue from being issued again on later turns.
                if (someone != null && emperor.Status == GeneralStatus.Idle && runCity != null)
                {
                    emperor.Status = GeneralStatus.Started;
                    GeneralLogic.MoveToCity(emperor, runCity);
                    var description = string.Format("主公，风闻{0}不堪{1}欺压，已经逃至{2}|主公何不趁此机会接回汉帝，洗刷汉贼恶名！", GameUI.Warning(emperor.Name), GameUI.Danger(runCity.GetKingdom().Name), GameUI.Warning(runCity.Name));
                    returnEvent = new GameEvent(GameEventType.Play_EmperorReturn, "献帝还京!")
                    {
                        Reporter = someone,
                        RelatedCities = new[] { runCity },
                        Description = description
                    };
                    // The rescue task runs six units past the current year-month value, is tied to
                    // the escape city and emperor, and rewards the player with that general.
                    GameTask task = new GameTask("拯救" + GameUI.Success(emperor.Name) + "!", TaskType.RescueGeneral, play.CurrentYearMonth)
                    {
                        EndTime = play.CurrentYearMonth + 6,
                        RelatedCityId = runCity.Id,
                        RelatedGeneralId = emperor.Id,
                        Reward = TaskReward.GainGeneral,
                        StartComment = string.Format("据传闻,{0}就在战场中,{1}必须亲自带队营救,向天下彰显勤王忠心!", GameUI.Success(emperor.Name), GameUI.Warning("主公")),
                        SuccessComment = string.Format("众卿家忠心可嘉,愿大家与朕一起共同光复汉室江山！"),
                        FailComment = string.Format("{0}陷入敌方重围,生死未卜,营救任务失败!", GameUI.Danger(emperor.Name))
                    };
                    play.Tasks.Add(task);
                }
            }
            return returnEvent;
        }

        /// <summary>
        /// 绝色美人
        /// </summary>
        /// <returns></returns>
        private static GameEvent[] HandleBeautyRaiseEvent()
        {
            // Returns an empty array when 30 or more kingdoms are active, the same cap the
            // defection handler uses.
            if (GameData.GetAllActiveKingdoms().Length >= 30)
            {
                return new GameEvent[0];
            }
            List<GameEvent> events = new List<GameEvent>();
            GamePlay play = GameData.GetGamePlay();
            Kingdom wei = GameData.GetAllActiveKingdoms().First();
            General xingcai = GameData.GetGeneralById(GENERAL_MU);
            General emperor = GameData.GetGeneralById(GENERAL_HAN);
            if (xingcai == null)
            {
                return null;
            }
            // The uprising needs several things at once. The player must be the first kingdom, and
            // general 998 must be an employed non-king of that kingdom. Domination must be at most
            // 120. She must be in a different city from general 997. The kingdom must hold more
            // than a third of all cities. Finally a 30% roll must pass.
            if (wei == play.PlayerKingdom && xingcai.Status == GeneralStatus.Employed && xingcai.GetKingdom() == wei && CoreMethod.Kingdom_GetDominationRate(wei) <= 120 && !xingcai.IsKing && xingcai.CityId != emperor.CityId && wei.GetCities().Length > GameData.GetAllCities().Length / 3 && GameMath.Percentage(0.3f))
            {
                List<City> raisedCities = new List<City>();
                City capital = null;
                foreach (var city in wei.GetCities())
                {
                    var leader = city.GetLeader();
                    // Cities led by the king never join the uprising.
                    if (leader == wei.GetKing())
                    {
                        continue;
                    }
                    // Her own city always joins and becomes the capital.
                    if (leader == xingcai)
                    {
                        raisedCities.Add(city);
                        capital = city;
                    }
                    else
                    {
                        int fitness = GeneralLogic.GetFitnessWithOther(xingcai, leader);
                        // Other cities join only under a male leader, on a roll whose first
                        // argument is 100 minus his fitness with her. Fitness 40 gives 60 against
                        // 200.
                        if (leader.Sex == GeneralSex.Man && GameMath.Rate(100 - fitness, 200))
                        {
                            raisedCities.Add(city);
                        }
                    }
                }
                if (raisedCities.Count > 0)
                {
                    // When she leads no city herself, the joined city with the highest ForceScore
                    // becomes the capital.
                    if (capital == null)
                    {
                        capital = (from c in raisedCities orderby c.ForceScore descending select c).First();
                    }
                    Kingdom newKingdom = CoreMethod.Kingdom_Create(xingcai, capital);
                    if (newKingdom != null)
                    {
                        // The capital is removed from the list because Kingdom_Create already
                        // received it; only the remaining cities are reassigned below.
                        raisedCities.Remove(capital);
                        var description = string.Format("各路英雄豪杰，{0}并非我心目中的英雄|有违当初与我定下的匡扶社稷的宏愿|如今我准备重举义旗，请大家助我打下美人江山！", GameUI.Danger(wei.GetKing().Name));
                        events.Add(new GameEvent(GameEventType.Play_BeautyRaise, "江山美人")
                        {
                            Reporter = xingcai,
                            Description = description
                        });
                        foreach (var city in raisedCities)
                        {
                            // Each follower city switches to the new kingdom directly and gets its
                            // own defection notice, shown with a wait time of 2 and no sound.
                            city.KingdomId = newKingdom.Id;
                            description = string.Format("我愿追随{0}，共襄美人天下！", GameUI.Success(xingcai.Name));
                            events.Add(new GameEvent(GameEventType.Betray, "武将策反")
                            {
                                Reporter = city.GetLeader(),
                                RelatedCities = new[] { city },
                                Description = description,
                                WaitTime = 2,
                                PlaySound = false
                            });
                        }
                    }
                }
            }
            return events.ToArray();
        }
        
        /// <summary>
        /// 城市官员投奔他国或自己的事件
        /// </summary>
        /// <returns></returns>
        private static GameEvent[] HandleLeaderBetrayEvent()
        {
            // Defection is disabled at betray level 0 and also stops once 30 kingdoms are active,
            // which limits how many splinter kingdoms can appear.
            if (GameInstance.BetrayLevel == 0 || GameData.GetAllActiveKingdoms().Length >= 30)
            {
                return new GameEvent[0];
            }
            List<GameEvent> events = new List<GameEvent>();
            GamePlay play = GameData.GetGamePlay();
            foreach (var city in GameData.GetAllCities())
            {
                if (city.KingdomId == 0)
                {
                    continue;
                }
                var kingdom = city.GetKingdom();
                var leader = city.GetLeader();
                var king = kingdom.GetKing();
                // A city led by its own king cannot defect, and boss or ghost leaders created by
                // the story events are exempt as well.
                if (leader == king)
                {
                    continue;
                }
                if (leader.Form == GeneralForm.Boss || leader.Form == GeneralForm.Ghost)
                {
                    continue;
                }
                int fitness = GeneralLogic.GetFitnessWithOther(leader, king);
                // A negative relationship with the kingdom becomes a positive push that is then
                // doubled. Relationship −3 gives 30 and then 60, while relationship 2 gives −20
                // and stays at that.
                int selfInterest = GeneralLogic.GetRelationshipWithKingdom(leader, kingdom) * -10;
                if (selfInterest > 0)
                {
                    selfInterest *= 2;
                }
                // The push starts from fitness with the king and is then reduced by a quarter of
                // the king's morality and an eighth of the leader's, as percentages.
                int chanceRate = GameMath.UpdateByPercent(fitness, selfInterest);
                chanceRate = GameMath.UpdateByPercent(chanceRate, -king.Morality / 4);
                chanceRate = GameMath.UpdateByPercent(chanceRate, -leader.Morality / 8);
                // Below betray level 3, high loyalty suppresses defection. Loyalty 94 applies −40
                // percent. Above 95 the rate is further reduced by a flat 10, floored at zero.
                if (GameInstance.BetrayLevel < 3)
                {
                    if (leader.Loyal > 90)
                    {
                        chanceRate = GameMath.UpdateByPercent(chanceRate, (leader.Loyal - 90) * -10);
                    }
                    if (leader.Loyal > 95)
                    {
                        chanceRate = GameMath.Clamp(chanceRate - 10, 0, 99999);
                    }
                }
                // Leaders of the targeted kingdom are twice as likely to defect, and leaders of AI
                // kingdoms half as likely.
                if (KingdomLogic.IsTarget(kingdom))
                {
                    chanceRate *= 2;
                }
                if (KingdomLogic.IsAI(kingdom))
                {
                    chanceRate /= 2;
                }
                // The base rate shrinks by 50 per year that passes, with floors of 1000, 750 and
                // 500 for levels 1, 2 and 3. If RateBigToSmall is 2 and 10 years have passed,
                // level 1 gives 4000 − 500 = 3500 and level 3 gives 2000 − 500 = 1500. Level 2
                // also doubles the chance and level 3 quadruples it.
                int baseRate = GameMath.Clamp(GameDifficulty.RateBigToSmall * 2000 - play.PassYear * 50, 1000, 99999);
                if (GameInstance.BetrayLevel == 2)
                {
                    chanceRate *= 2;
                    baseRate = GameMath.Clamp(GameDifficulty.RateBigToSmall * 1500 - play.PassYear * 50, 750, 99999);
                }
                if (GameInstance.BetrayLevel == 3)
                {
                    chanceRate *= 4;
                    baseRate = GameMath.Clamp(GameDifficulty.RateBigToSmall * 1000 - play.PassYear * 50, 500, 99999);
                }
                if (!GameMath.Rate(chanceRate, baseRate))
                {
                    continue;
                }
                Kingdom newKingdom = null;
                // Collects each distinct kingdom owning a city next to the defecting city; the
                // first one whose roll passes takes the city.
                var neighborKingdoms = (from c in city.GetConnectedCities() where c.KingdomId > 0 select c).Select(DataExtension.GetKingdom).Distinct();
                foreach (var nKingdom in neighborKingdoms)
                {
                    if (nKingdom == kingdom)
                    {
                        continue;
                    }
                    int nKingFit = GeneralLogic.GetFitnessWithOther(leader, nKingdom.GetKing());
                    // This uses the relationship with the kingdom being left, with the opposite
                    // sign from the check above, times 10.
                    int nSelfInterest = GeneralLogic.GetRelationshipWithKingdom(leader, kingdom) * 10;
                    // The chance falls as fitness with the neighbouring king rises. It is halved
                    // when the neighbour is the targeted kingdom, and it is rolled against 500.
                    int nChanceRate = GameMath.UpdateByPercent((100 - nKingFit), nSelfInterest);
                    if (KingdomLogic.IsTarget(nKingdom))
                    {
                        nChanceRate /= 2;
                    }
                    if (GameMath.Rate(nChanceRate, 500))
                    {
                        newKingdom = nKingdom;
                        break;
                    }
                }
                // When no neighbour accepts, the leader founds his own kingdom in the city; if
                // creation fails, the city stays put and no event is produced.
                if (newKingdom == null)
                {
                    Kingdom newKingdom2 = CoreMethod.Kingdom_Create(leader, city);
                    if (newKingdom2 != null)
                    {
                        var description = string.Format("我{0}今日决意脱离{1}统治,自立为王,与各路英雄逐鹿中原!", GameUI.Warning(leader.Name), GameUI.Danger(kingdom.Name));
                        events.Add(new GameEvent(GameEventType.Betray, "自立为王")
                        {
                            Reporter = leader,
                            RelatedCities = new[] { city },
                            Description = description
                        });
                    }
                }
                else
                {
                    // Joining a neighbour only changes the city's owner; the leader stays in
                    // charge of the city.
                    city.KingdomId = newKingdom.Id;
                    var description = string.Format("我{0}今日决意脱离{1}另寻明主,扶保{2}创立太平盛世!", GameUI.Warning(leader.Name), GameUI.Danger(kingdom.Name), GameUI.Success(newKingdom.Name));
                    events.Add(new GameEvent(GameEventType.Betray, "投奔他国")
                    {
                        Reporter = leader,
                        RelatedCities = new[] { city },
                        Description = description
                    });
                }
            }
            return events.ToArray();
        }


        /// <summary>
        /// 英雄训练事件
        /// </summary>
        /// <returns></returns>
        private static GameEvent[] HandleCustomKingTrainingEvent(GamePlay play)
        {
            List<GameEvent> events = new List<GameEvent>();
            Kingdom shu = play.PlayerKingdom;
            General king = shu.GetKing();
            General haggard = GameData.GetGeneralById(GENERAL_HUI);
            General wings = GameData.GetGeneralById(GENERAL_QIU);
            // Precedence groups this as: not a custom king, or (a 50% roll and not debug mode).
            // Non-custom kings never get trials, and debug mode removes the roll.
            if (!king.IsCustom || GameMath.Percentage(0.5f) && !GameInstance.DebugMode)
            {
                return new GameEvent[0];
            }
            // Uses the same rule as the emperor rescue: the strongest enemy city bordering the
            // player. Without one, no trial is offered.
            City appearCity = (from c in GameData.GetAllCities()
                               where c.KingdomId != shu.Id && c.KingdomId > 0
                                   && c.GetConnectedCities().Any(cc => cc.KingdomId == shu.Id)
                               orderby c.ForceScore descending
                               select c).FirstOrDefault();
            if (appearCity == null)
            {
                return new GameEvent[0];
            }
            // The level-4 trial is offered only while the king has no normal skill and no
            // GainSkill4 task exists yet, which prevents duplicate tasks on later turns.
            if (king.Level >= 4)
            {
                if (!king.Skills.Any(s => s.IsNormal))
                {
                    if (!play.Tasks.Any(t => t.Reward == TaskReward.GainSkill4))
                    {
                        var description = GameUI.Warning("苍天如圆盖 陆地似棋局 世人黑白分 往来争荣辱");
                        events.Add(new GameEvent(GameEventType.Play_HeroTrain, "将军的试炼!")
                        {
                            Reporter = haggard,
                            RelatedCities = new[] { appearCity },
                            Description = description
                        });
                        GameTask task = new GameTask(GameUI.Success("将军") + "的试炼!", TaskType.SearchGeneral, play.CurrentYearMonth)
                        {
                            RelatedCityId = appearCity.Id,
                            RelatedGeneralId = haggard.Id,
                            Reward = TaskReward.GainSkill4,
                            StartComment = string.Format("据传闻,在{0}战场中出现神秘的隐士|传言: {1}", GameUI.Success(appearCity.Name), GameUI.Warning("荣者自安安 辱者定碌碌 南阳有隐居 高眠卧不足")),
                            SuccessComment = string.Format("你虽不是三国之人,却怀安邦定国之志,但你空有其志,无有其才!"),
                            FailComment = string.Format("你虽然找到了这里,但我却没有什么可以教你!")
                        };
                        play.Tasks.Add(task);
                        // Returning here means the level-8 trial is never issued on the same turn
                        // as the level-4 one.
                        return events.ToArray();
                    }
                }
            }
            if (king.Level >= 8)
            {
                // The level-8 trial requires that the king has no advanced or super skill and that
                // no GainSkill8 task exists yet.
                if (!king.Skills.Any(s => s.IsAdvanced || s.IsSuper))
                {
                    if (!play.Tasks.Any(t => t.Reward == TaskReward.GainSkill8))
                    {
                        var description = GameUI.Danger("历经千年的追索,终于让我在三国世界找到了你!");
                        events.Add(new GameEvent(GameEventType.Play_HeroTrain, "都督的试炼!")
                        {
                            Reporter = wings,
                            RelatedCities = new[] { appearCity },
                            Description = description
                        });
                        GameTask task = new GameTask(GameUI.Success("都督") + "的试炼!", TaskType.FightGeneral, play.CurrentYearMonth)
                        {
                            RelatedCityId = appearCity.Id,
                            RelatedGeneralId = wings.Id,
                            Reward = TaskReward.GainSkill8,
                            StartComment = string.Format("据传闻,在{0}战场中出现黑暗的骑士|四处传言: {1}", GameUI.Success(appearCity.Name), GameUI.Danger("时空的追捕人 梦想的吞噬者")),
                            SuccessComment = string.Format("我竟然失败了 似乎有一股神奇的力量在协助你 收下这个技能 好自为之吧!"),
                            FailComment = string.Format("今日让你侥幸逃脱 但总有一天会了结我们的恩怨!")
                        };
                        play.Tasks.Add(task);
                    }
                }
            }
            return events.ToArray();
        }

        /// <summary>
        /// 城市奇遇事件
        /// </summary>
        /// <returns></returns>
        private static GameEvent[] HandleAdventureEvent(GamePlay play)
        {
            List<GameEvent> events = new List<GameEvent>();
            Kingdom shu = play.PlayerKingdom;
            General ai = GameData.GetGeneralById(GENERAL_AI);
            // Only one adventure exists at a time. Once the current year-month passes its start it
            // is closed, and either way no new adventure starts this turn, so a new one can only
            // start on a later turn.
            if (Adventure.Current != null)
            {
                if (play.CurrentYearMonth > Adventure.Current.StartTime)
                {
                    Adventure.Close();
                }
                return new GameEvent[0];
            }
            // New adventures appear only in months 3 and 9, in a random city of the player's.
            bool needPop = play.Month == 3 || play.Month == 9;
            if (!needPop)
            {
                return new GameEvent[0];
            }
            City adventureCity = GameMath.RandomItem(shu.GetCities());
            Adventure adventure = new Adventure()
            {
                AdventureCity = adventureCity,
                AdventureGeneral = ai,
                StartTime = play.CurrentYearMonth
            };
            Adventure.Start(adventure);
            var description = GameUI.Warning("苍天已死 英雄难觅 天下豪杰唯将军与艾尔!");
            events.Add(new GameEvent(GameEventType.Adventure, "城市奇遇!")
            {
                Reporter = ai,
                RelatedCities = new[] { adventureCity },
                Description = description
            });
            // General 993 is re-rolled for each adventure, so its stats, skills and gear from
            // earlier adventures are overwritten.
            GeneralLogic.UpgradeTo(ai, 12);
            // Strength grows with the number of adventures and is clamped to 50 to 200. A count of
            // 4 gives 20, which is raised to 50, with a ceiling of 99. A count of 30 gives 150,
            // raising the ceiling to 199. A count of 40 or more gives 200, with a ceiling of 255.
            int strength = GameMath.Clamp(play.AdventureCount * 5, 50, 200);
            int maxAbility = 99;
            if (strength > 100)
            {
                maxAbility = 199;
            }
            if (strength == 200)
            {
                maxAbility = 255;
            }
            // Stamina is random from strength up to 100 while strength is below 100; otherwise it
            // is fixed at 100.
            ai.Stamina = strength < 100 ? GameMath.Rand(strength, 100) : 100;
            ai.Force = GameMath.Rand(strength, maxAbility);
            ai.Intelligence = GameMath.Rand(strength, maxAbility);
            ai.Morality = GameMath.Rand(strength, maxAbility);
            ai.ClearSkill();
            // Two random valid skills whose type includes the Special flag replace all existing
            // skills.
            var skillPool = GameMath.RandomItems((from s in GameData.GetAllSkills() where s.IsValid && ((int)s.Type & (int)SkillType.Special) > 0 select s), 2);
            foreach (var skill in skillPool)
            {
                ai.AddSkill(skill.Id);
            }
            // The weapon comes from any non-armor equipment, and the armor from the armor list.
            ai.WeaponId = GameMath.RandomItem((from e in GameData.GetAllEquipments(EquipmentType.All) where e.Type != EquipmentType.Armor select e)).Id;
            ai.ArmorId = GameMath.RandomItem((from e in GameData.GetAllEquipments(EquipmentType.Armor) select e)).Id;
            return events.ToArray();
        }

        #endregion
    }
}
