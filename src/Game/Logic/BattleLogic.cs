/*
 * Runs the battle in progress, held in the static Current, and settles its effects on the wider
 * game. The two start methods build or rewrite the defending corps and pass the battle to
 * StartBattle. StartBattle stores it and, for a battle the player takes part in that is not
 * already loaded, places armies and applies start effects. While it runs, StartTurn and EndTurn
 * move the stage between attack and defence turns, and the selection helpers keep one army
 * selected. ReinforceFromCity can add generals from the AI defender's city. FinalizeBattle applies
 * deaths, flight, captures, resources and ownership, then lets AI kingdoms react, closes the bound
 * task and counts wins.
 */
using Game.AI;
using Game.Core;
using Game.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Logic
{
    /// <summary>
    /// when battle scene Loaded, we use this class to init the battle .
    /// </summary>
    static class BattleLogic
    {
        /// <summary>
        /// Set only by StartBattle. The selection, turn and reinforcement methods read it, so a
        /// battle must be started before any of them is called.
        /// </summary>
        public static Battle Current { get; private set; }
        public static BattleCommand CurrentCommand;

        /// <summary>
        /// Returns null when no army is selected. SelectBattleArmy keeps at most one army selected,
        /// so the first match is the only one.
        /// </summary>
        public static BattleArmy GetSelectedBattleArmy()
        {
            return Current.AllArmies.Where(a => a.Selected).FirstOrDefault();
        }
        /// <summary>
        /// Clears every mark and every selection first, so afterwards the given army is the only
        /// selected one, provided it is in Current.AllArmies.
        /// </summary>
        public static void SelectBattleArmy(BattleArmy selectedArmy)
        {
            ClearArmyMarks();
            foreach (var a in Current.AllArmies)
            {
                a.Selected = false;
            }
            selectedArmy.Selected = true;
        }
        public static void ClearArmyMarks()
        {
            foreach (var a in Current.AllArmies)
            {
                a.Marked = false;
            }
        }

        /// <summary>
        /// During Init the acting side is the player's side. After that, AttackTurn maps to Attack
        /// and every other stage maps to Defence.
        /// </summary>
        public static BattleSide GetCurrentSide()
        {
            return Current.Stage == BattleStage.Init ? Current.PlayerSide :
                Current.Stage == BattleStage.AttackTurn ? BattleSide.Attack : BattleSide.Defence;
        }

        /// <summary>
        /// Turn-end skills apply to the side whose turn is ending, before the stage flips. Any
        /// stage other than AttackTurn, Init included, becomes AttackTurn. So the first EndTurn
        /// from Init applies turn-end skills to the player's corps and hands the turn to the
        /// attacker.
        /// </summary>
        public static void EndTurn()
        {
            var side = GetCurrentSide();
            var corps = Current.GetCorpsBySide(side);
            SkillLogic.ApplyBattleTurnEnd(corps);
            Current.Stage = Current.Stage == BattleStage.AttackTurn ? BattleStage.DefenceTurn : BattleStage.AttackTurn;              
        }
        public static void StartMyAttackBattle(BattleCorpsData myCorpsData, City targetCity)
        {
            var targetGenerals = targetCity.GetGenerals();
            // Takes the city's leader and generals with at least 200 troops, in the city's list
            // order, up to the corps limit. The BattleCorpsData constructor adds the leader
            // separately and drops the leader's id from this list.
            var selectedGenerals = targetGenerals.Where(g => g.IsLeader || g.Army >= GeneralWrapper.WEAK_ARMY).Take(CoreMethod.Battle_CorpsMaxGenerals(true)).ToArray();
            var targetLeader = targetCity.GetLeader();
            // The defending corps carries the city's whole food and gold. FinalizeBattle later
            // hands the corps' amounts to the retreat city, the captured city or back to the
            // target city.
            var corpsData = new BattleCorpsData(BattleSide.Defence, targetCity.Food, targetCity.Gold,
                targetLeader.Id, selectedGenerals.Select(g => g.Id).ToArray());
            var battleData = new BattleData(BattleSide.Attack, myCorpsData, corpsData, targetCity.Id);
            var battle = new Battle(battleData, false);
            StartBattle(battle);
            // The target joins the current month's attacked-city list only after the battle has
            // been started.
            GameData.GetGamePlay().CurrentMonthAttackCityIDs.Add(targetCity.Id);
        }
        /// <summary>
        /// Replaces the battle's existing defending armies with the chosen leader, flagged as
        /// leader, followed by the chosen generals. The corps' armies are then rebuilt from that
        /// data before the battle starts.
        /// </summary>
        public static void StartMyDefenceBattle(Battle battle, General leader, General[] selectedGenerals)
        {
            battle.DefendCorps.Data.Armies.Clear();
            battle.DefendCorps.Data.Armies.Add(new BattleArmyData(leader.Id, true));
            foreach (var g in selectedGenerals)
            {
                battle.DefendCorps.Data.Armies.Add(new BattleArmyData(g.Id, false));
            }
            battle.DefendCorps.RegenerateArmy();
            StartBattle(battle);
        }
        public static void StartBattle(Battle battle)
        {
            Current = battle;
            // When the player only observes, or the battle is already loaded, Current is set and
            // nothing else happens.
            if (Current.PlayerSide != BattleSide.Observer && !Current.Loaded)
            {
                Current.PlaceArmies();
                BattleStrategyLogic.Initialize();
                SkillLogic.ApplyBattleStart(Current);
            }
        }
        /// <summary>
        /// With a target kingdom, deaths are applied first, and the rest depends on WinSide. An
        /// attacker win takes the city. A defender win returns resources and imprisons captured
        /// attackers. Any other WinSide leaves only deaths and the city-ruin step. The AI
        /// reactions, task closing, win count and special handling run in every case.
        /// </summary>
        public static void FinalizeBattle(Battle battle)
        {
            if (battle.TargetKingdom != null)
            {
                //武将立即死亡
                var deadArmies = battle.AllArmies.Where(a => a.Status == BattleArmyStatus.Dead);
                // Dead generals die before any dismiss, flee or capture handling.
                foreach (var a in deadArmies)
                {
                    GeneralLogic.Die(a.Data.General);
                }
                if (battle.WinSide == BattleSide.Attack)
                {
                    //veto this city kingdom related relationship
                    foreach (var g in battle.TargetCity.GetGenerals())
                    {
                        // Runs before anyone leaves the city, so every general still in it,
                        // whether they fought or not, gets -1 relationship with the attacking
                        // kingdom.
                        GeneralLogic.AddRelationshipWithKingdom(g, battle.SourceKingdom, -1);
                    }
                    //NOTE Dismiss 与 Flee优先级高于Captured
                    //武将立即失野
                    var dismissArmies = battle.DefendCorps.AllArmies.Where(a => a.Status == BattleArmyStatus.Dismiss);
                    foreach (var a in dismissArmies)
                    {
                        GeneralLogic.Dismiss(a.General.Data);
                    }
                    //武将撤退（如果有逃离城市，优先选择）
                    var fleeArmies = battle.DefendCorps.AllArmies.Where(a => a.Status == BattleArmyStatus.Flee);
                    // The defending leader's own flee city is used first. A null result from the
                    // best-retreat search means there is nowhere to retreat.
                    var retreatCity = battle.DefendCorps.Leader.FleeCity;
                    if (retreatCity == null)
                    {
                        retreatCity = CoreMethod.Battle_GetBestRetreatCity(battle.TargetCity);
                    }
                    // With a retreat city, the corps' gold and food go there. Otherwise they go
                    // into the target city, which the attacker takes a few steps later.
                    var targetLoss = new CityResource
                    {
                        Gold = battle.DefendCorps.Gold,
                        Food = battle.DefendCorps.Food
                    };
                    if (retreatCity != null)
                    {
                        //将剩下的粮草给撤退城
                        retreatCity.AddResource(targetLoss);
                        //高难度下进攻方也从撤退城得到50％资源
                        if (GameDifficulty.HigherThanGeneral && battle.PlayerSide == BattleSide.Defence)
                        {
                            // Applies when the player defends on harder difficulty. Half the
                            // amount moves from the retreat city to the target city, with each
                            // field truncated: 301 gold moves 150.
                            retreatCity.MoveResource(battle.TargetCity, targetLoss * 0.5f);
                        }
                    }
                    else
                    {
                        //将剩下的粮草给进攻方
                        battle.TargetCity.AddResource(targetLoss);
                    }
                    // A fleeing army without its own flee city follows the common retreat. If that
                    // is also null, the general is dismissed; otherwise the general moves there
                    // from the target city.
                    foreach (var a in fleeArmies)
                    {
                        if (a.FleeCity == null)
                        {
                            a.Flee(retreatCity);
                        }
                        if (a.FleeCity == null)
                        {
                            GeneralLogic.Dismiss(a.General.Data);
                        }
                        else
                        {
                            battle.TargetCity.MoveGeneral(a.FleeCity, a.General.Data);
                        }
                    }
                    //城中其它武将撤退
                    var defendGenerals = battle.DefendCorps.Generals.Select(g => g.Data);
                    // Generals still in the city who were not in the defending corps follow the
                    // common retreat, or are dismissed when there is none. Fleeing generals have
                    // already been moved out by this point.
                    var otherGenerals = battle.TargetCity.GetGenerals().Where(g => !defendGenerals.Contains(g)).ToArray();
                    if (retreatCity == null)
                    {
                        foreach (var g in otherGenerals)
                        {
                            GeneralLogic.Dismiss(g);
                        }
                    }
                    else
                    {
                        battle.TargetCity.MoveGenerals(retreatCity, otherGenerals);
                    }
                    //城池易主，进攻方士兵仅在城里的要调入城里
                    battle.SourceCity.CaptureCity(battle.TargetCity, battle.AttackCorps);
                    //进攻方士兵（只有剩余兵和体力全恢复的武将才能撤退）
                    var attackFleeArmies = battle.AttackCorps.AllArmies.Where(a => a.Status == BattleArmyStatus.Flee);
                    // Runs after CaptureCity. Armies without a flee city, or whose flee city fails
                    // the kingdom check, are not moved here.
                    foreach (var a in attackFleeArmies)
                    {
                        if (a.FleeCity != null)
                        {
                            if (a.FleeCity.KingdomId == 0 || a.FleeCity.KingdomId == battle.SourceCity.KingdomId) //中立或己方势力才可以逃进去
                            {
                                battle.SourceCity.MoveGeneral(a.FleeCity, a.General.Data);
                            }
                        }
                    }
                    //city loser
                    //防守方与进攻方的武将可能被俘虏
                    var capturedGenerals = battle.DefendCorps.AllArmies.Where(a => a.Status == BattleArmyStatus.Captured).Select(a => a.General);
                    // Captured defenders are imprisoned in the target city after it has passed to
                    // the attacker.
                    foreach (var g in capturedGenerals)
                    {
                        battle.TargetCity.CaptureGeneral(g.Data);
                    }
                    // Checked after the capture, so losing its last city leaves the target kingdom
                    // with zero cities.
                    if (battle.TargetKingdom.GetCities().Length == 0) //灭亡判断
                    {
                        battle.TargetKingdom.ExtinctBy(battle.SourceKingdom);
                    }
                    else
                    {
                        battle.TargetKingdom.AlterKingBy(battle.SourceKingdom);
                    }
                }
                else if (battle.WinSide == BattleSide.Defence)
                {
                    //引发进攻方武将与势力的关系
                    foreach (var g in battle.AttackCorps.Generals)
                    {
                        // On a failed attack, each attacking general gets -1 relationship with the
                        // defending kingdom.
                        GeneralLogic.AddRelationshipWithKingdom(g.Data, battle.TargetKingdom, -1);
                    }
                    //防守方
                    var defenderGain = new CityResource
                    {
                        Gold = battle.DefendCorps.Gold,
                        Food = battle.DefendCorps.Food
                    };
                    // The defending corps' gold and food go back into the target city. Fleeing
                    // defenders with a flee city move there; the others stay.
                    battle.TargetCity.AddResource(defenderGain);
                    var fleeArmies = battle.DefendCorps.AllArmies.Where(a => a.Status == BattleArmyStatus.Flee);
                    foreach (var a in fleeArmies)
                    {
                        if (a.FleeCity != null)
                        {
                            battle.TargetCity.MoveGeneral(a.FleeCity, a.General.Data);
                        }
                    }
                    //攻击方
                    var attackFleeArmies = battle.AttackCorps.AllArmies.Where(a => a.Status == BattleArmyStatus.Flee);
                    foreach (var a in attackFleeArmies)
                    {
                        // Armies fleeing to their own home city are skipped. The others need a
                        // neutral flee city, or one owned by the home city's kingdom; the move
                        // itself is made from SourceCity.
                        if (a.FleeCity != null && a.FleeCity != a.Corps.FromCity)
                        {
                            if (a.FleeCity.KingdomId == 0 || a.FleeCity.KingdomId == a.Corps.FromCity.KingdomId) //中立或己方势力才可以逃进去
                            {
                                battle.SourceCity.MoveGeneral(a.FleeCity, a.General.Data);
                            }
                        }
                    }
                    // The attack leader's flee city takes the corps' gold and food, falling back
                    // to SourceCity.
                    var retreatCity = battle.AttackCorps.Leader.FleeCity;
                    if (retreatCity == null)
                    {
                        retreatCity = battle.SourceCity;
                    }
                    var sourceLoss = new CityResource
                    {
                        Gold = battle.AttackCorps.Gold,
                        Food = battle.AttackCorps.Food
                    };
                    retreatCity.AddResource(sourceLoss);
                    //高难度下防守方也从撤退城得到50％资源
                    if (retreatCity != null && GameDifficulty.HigherThanGeneral && battle.PlayerSide == BattleSide.Attack)
                    {
                        // Here the player attacks, so on harder difficulty half the returned
                        // amount, truncated per field, moves from the retreat city into the target
                        // city.
                        retreatCity.MoveResource(battle.TargetCity, sourceLoss * 0.5f);
                    }
                    //捕虏入狱
                    var capturedGenerals = battle.AttackCorps.AllArmies.Where(a => a.Status == BattleArmyStatus.Captured).Select(a => a.General);
                    // Captured attackers are imprisoned in the defending city.
                    foreach (var g in capturedGenerals)
                    {
                        battle.TargetCity.CaptureGeneral(g.Data);
                    }
                    var capturedDefenders = battle.DefendCorps.AllArmies.Where(a => a.Status == BattleArmyStatus.Captured).Select(a => a.General);
                    foreach (var g in capturedDefenders)
                    {
                        retreatCity.CaptureGeneral(g.Data); //防守方被俘武将关押在撤退城
                    }
                    //进攻失败时势力领导转移
                    battle.SourceKingdom.AlterKingBy(battle.TargetKingdom);
                    // Reassigned after flight and capture may have changed which generals are in
                    // SourceCity.
                    battle.SourceCity.AutoAssignLeader();

                }
                //If no General in city, dismiss
                CoreMethod.Battle_CityRuin(battle);
            }
            else
            {
                // Without a target kingdom, no deaths, flights or captures are settled; only an
                // attacker win changes the city's owner.
                if (battle.WinSide == BattleSide.Attack)
                {
                    //带兵占领
                    battle.SourceCity.CaptureCity(battle.TargetCity, battle.AttackCorps);
                }
            }

            //武将离开
            if (battle.SourceCity.GetGenerals().Length == 0)
            {
                // Checked after every outcome: a source city left with no generals goes through
                // TryEmpty.
                battle.SourceCity.TryEmpty();
            }

            // AI reactions run when the player took part, or on harder difficulty also for AI-only
            // battles. Both belligerents go first, then each distinct non-null neighbouring
            // kingdom of the target city once.
            if (battle.PlayerSide != BattleSide.Observer || GameDifficulty.HigherThanGeneral)
            {
                //let AI have a chance to think
                AIMethod.Kingdom_AI_Strategy(battle.SourceKingdom);
                AIMethod.Kingdom_AI_Strategy(battle.TargetKingdom);
                var otherKingdoms = battle.TargetCity.GetConnectedCities().Select(c => c.GetKingdom()).Where(k => k != null && k != battle.SourceKingdom && k != battle.TargetKingdom).Distinct().ToArray();
                foreach (var k in otherKingdoms)
                {
                    AIMethod.Kingdom_AI_Strategy(k);
                }
            }
            GameTaskLogic.CloseTask(GameData.GetGamePlay(), battle.BattleTask);
            //Win Count +1
            if (battle.WinSide == battle.PlayerSide)
            {
                // When the player's side wins, every general of the player corps gets a win,
                // whatever their army's final status.
                foreach (var g in battle.PlayerCorps.Generals)
                {
                    g.Data.Career.BattleWin++;
                }
            }
            // Runs last, after ownership changes, so it reads the target city's leader as it is
            // after the battle.
            BattleLogic.SpecialHandleAfterBattle(battle);
        }
        /// <summary>
        /// Resets action points and charges daily food for the side about to act. The turn counter
        /// is increased before turn-start skills, so those skills run with the new count.
        /// </summary>
        public static void StartTurn(BattleSide side)
        {
            var b = Current;
            var corps = b.GetCorpsBySide(side);
            corps.ResetActionPoint();
            corps.CostDailyFood();
            b.Turn++;
            SkillLogic.ApplyBattleTurnStart(corps);
            // Runs at every turn start, whichever side is starting.
            SpecialHandleByTurn(BattleLogic.Current);
        }

        /// <summary>
        /// Works only while the AI defends. It fills the free slots up to the corps limit with city
        /// generals not already in the corps who have at least 200 troops, highest MilitaryScore
        /// first. Example: limit 5, 3 active armies, 4 eligible generals and 1 empty point gives
        /// one new army.
        /// </summary>
        public static BattleArmy[] ReinforceFromCity()
        {
            var b = Current;
            if (b.AISide != BattleSide.Defence)
            {
                return new BattleArmy[0];
            }
            var corps = b.AICorps;
            var count = CoreMethod.Battle_CorpsMaxGenerals(true) - corps.ActiveArmies.Length;
            if (count == 0)
            {
                return new BattleArmy[0];
            }
            var reinforced = corps.FromCity.GetGenerals().Except(corps.Generals.Select(g => g.Data)).Where(g => g.Army >= GeneralWrapper.WEAK_ARMY).OrderByDescending(g => g.MilitaryScore).Take(count).ToArray();
            if (reinforced.Length == 0)
            {
                return new BattleArmy[0];
            }
            // Free points within range 1 of the castle are collected once. Each used point is
            // removed, so no two reinforcements share a point, and generals left over when the
            // points run out stay in the city.
            var emptyPosition = BattleFieldLogic.GetRangePoints(b.BattleField.CastleLocation, 1).Where(p => BattleFieldLogic.GetArmyByPoint(p) == null).ToList();
            var result = new List<BattleArmy>();
            foreach (var g in reinforced)
            {
                if (emptyPosition.Count == 0)
                {
                    break;
                }
                var ep = GameMath.RandomItem(emptyPosition);
                var army = corps.Join(g);
                army.Location = ep;
                result.Add(army);
                emptyPosition.Remove(ep);
            }
            return result.ToArray();
        }

        /// <summary>
        /// 剧情
        /// </summary>
        /// <param name="battle"></param>
        static void SpecialHandleByTurn(Battle battle)
        {
            //赵云
            var zhaoyunArmy = battle.AICorps.ActiveArmies.Where(a => a.General.Data.Form == GeneralForm.Boss).FirstOrDefault();
            // The first active AI army whose general has Boss form is set back to 1000 troops and
            // 100 stamina at every turn start.
            if (zhaoyunArmy != null)
            {
                zhaoyunArmy.General.Army = 1000;
                zhaoyunArmy.General.CurrentStamina = 100;
            }
        }
        static void SpecialHandleAfterBattle(Battle battle)
        {
            var leader = battle.TargetCity.GetLeader();
            // When the attacker won and the city's leader has Boss form, the city is fully
            // developed.
            if (battle.WinSide == BattleSide.Attack)
            {
                //长阪坡后主逃完皇叔增加府市等等
                if (leader != null && leader.Form == GeneralForm.Boss)
                {
                    battle.TargetCity.FullDevelop();
                }
            }
        }
    }
}
