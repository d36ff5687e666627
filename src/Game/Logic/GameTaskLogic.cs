/*
 * Maintains the game's task list. UpdateTasks closes expired or no-longer-running tasks.
 * CompleteTask marks a task successful and grants its reward when the acting general qualifies.
 * CloseTask undoes the general setup of unsuccessful search and rescue tasks before removing them.
 * FindBattleTask binds one matching task to a battle the player attacks and adds the task's
 * general, hidden, to a corps; BattleLogic.FinalizeBattle later closes that task.
 */
using Game.Core;
using Game.Data;
using System.Collections.Generic;
using System.Linq;

namespace Game.Logic
{
    public static class GameTaskLogic
    {
        public static void UpdateTasks(GamePlay play, List<GameEvent> events)
        {
            // Tasks ending before the current year-month, or not running, are copied to an array
            // first, because CloseTask removes them from play.Tasks inside the loop.
            var tasks = play.Tasks.Where(t => t.EndTime < play.CurrentYearMonth || t.Status != TaskStatus.Running).ToArray();
            foreach (var t in tasks)
            {
                // Equipment tied to the task is released by setting its CityId to 0.
                if (t.RelatedEquipmentId > 0)
                {
                    GameData.GetEquipmentById(t.RelatedEquipmentId).CityId = 0;
                }
                CloseTask(play, t);
            }
        }

        /// <summary>
        /// return result, false is complete failed
        /// </summary>
        /// <param name="task"></param>
        /// <param name="actor"></param>
        /// <param name="reward"></param>
        /// <returns></returns>
        public static bool CompleteTask(this GameTask task, General actor, object reward)
        {
            var result = true;
            // Success is set before the checks, so a task whose operator fails the condition still
            // ends successful while the method returns false. Reward types not listed grant
            // nothing and return true.
            task.Status = TaskStatus.Success;
            switch (task.Reward)
            {
                case TaskReward.GainGeneral:
                    // Only a king receives the general, into the king's city.
                    result = actor.IsKing;
                    if (result)
                    {
                        actor.GetCity().GetGeneral(reward as General);
                    }
                    break;
                case TaskReward.GainSkill4:
                    // Requires a custom king with no normal skill yet; GainSkill8 checks the same
                    // for advanced skills.
                    result = actor.IsKing && actor.IsCustom && !actor.Skills.Any(s => s.IsNormal);
                    if (result)
                    {
                        actor.AddSkill((reward as Skill).Id);
                    }
                    break;
                case TaskReward.GainSkill8:
                    result = actor.IsKing && actor.IsCustom && !actor.Skills.Any(s => s.IsAdvanced);
                    if (result)
                    {
                        actor.AddSkill((reward as Skill).Id);
                    }
                    break;
                case TaskReward.GainEquipment:
                    result = actor.Status == GeneralStatus.Employed;
                    if (result)
                    {
                        EquipmentLogic.ToGeneral(reward as Equipment, actor);
                    }
                    break;
            }
            return result;
        }
        public static void CloseTask(GamePlay play, GameTask task)
        {
            if (task == null)
            {
                return;
            }
            // Successful tasks are only removed. A failed search sends a battlefield-start general
            // back to NotStart for the following year, and a failed rescue resets the general to
            // NotStart.
            if (task.Status != TaskStatus.Success)
            {
                switch (task.Type)
                {
                    case TaskType.SearchGeneral:
                        var sgeneral = GameData.GetGeneralById(task.RelatedGeneralId);
                        if (sgeneral.StartMethod == GeneralStartMethod.BattleField)
                        {
                            sgeneral.Status = GeneralStatus.NotStart;
                            sgeneral.StartYear = (short)(play.Year + 1);
                        }
                        break;
                    case TaskType.RescueGeneral:
                        var rgeneral = GameData.GetGeneralById(task.RelatedGeneralId);
                        rgeneral.Reset(0);
                        rgeneral.Status = GeneralStatus.NotStart;
                        break;
                }
            }
            play.Tasks.Remove(task);
        }
        public static void CloseTaskByEquipment(GamePlay play, Equipment equipment)
        {
            equipment.CityId = 0;
            // Removes every purchase task for this equipment, not just the first.
            play.Tasks.RemoveAll(t => t.Type == TaskType.PurchaseEquipment && t.RelatedEquipmentId == equipment.Id);
        }
        public static void FindBattleTask(Battle battle)
        {
            if (battle.PlayerSide != BattleSide.Attack)
            {
                return;
            }
            var play = GameData.GetGamePlay();
            // The sort key is type minus reward × 100, so a higher reward sorts first. Reward 2
            // with type 3 gives -197, ahead of reward 1 with type 1 at -99. Only fight, rescue or
            // search tasks for this city, or for any city (id 0), qualify.
            var task = play.Tasks.OrderBy(t =>
                (byte)t.Type - (byte)t.Reward * 100
                ).FirstOrDefault(t =>
                (t.Type == TaskType.FightGeneral || t.Type == TaskType.RescueGeneral || t.Type == TaskType.SearchGeneral) &&
                (t.RelatedCityId == 0 || t.RelatedCityId == battle.TargetCity.Id)
                );
            if (task == null)
            {
                return;
            }
            battle.BindTask(task);
            switch (task.Type)
            {
                case TaskType.RescueGeneral:
                    var rgeneral = GameData.GetGeneralById(task.RelatedGeneralId);
                    // The general to rescue joins the player's corps hidden, with priority 20000,
                    // and cannot flee.
                    var rarmy = battle.PlayerCorps.Join(rgeneral);
                    rarmy.Hide();
                    rarmy.Priority = 20000;
                    rarmy.CanFlee = false;

                    break;
                case TaskType.SearchGeneral:
                    var sgeneral = GameData.GetGeneralById(task.RelatedGeneralId);
                    var sarmy = battle.PlayerCorps.Join(sgeneral);
                    sarmy.Hide();
                    break;
                case TaskType.FightGeneral:
                    var fgeneral = GameData.GetGeneralById(task.RelatedGeneralId);
                    // The opponent joins the AI corps hidden and unable to flee, restored to full
                    // and marked visual.
                    var farmy = battle.AICorps.Join(fgeneral);
                    farmy.Hide();
                    farmy.CanFlee = false;
                    farmy.General.Full();
                    farmy.General.IsVisual = true;
                    break;
            }
        }

    }
}
