/*
 * Describes a quest: its type, its related city, general and equipment ids, its start, success and
 * failure messages, a time window, a reward and a status. A new task is Running from its start
 * time, with EndTime YearMonth.INFINITE and no reward until the caller sets them.
 */
using System;

namespace Game.Data
{
    [Serializable]
    public class GameTask
    {
        public GameTask(string name, TaskType type, YearMonth startTime)
        {
            // Id is taken from the object's hash code at construction and never changes afterward.
            Id = GetHashCode();
            Name = name;
            Type = type;
            StartTime = startTime;
            EndTime = YearMonth.INFINITE;
            Reward = Game.Data.TaskReward.None; //目前只考虑比较简单的奖励，获得城，获得武将(含道具)，扣除武将忠诚度，建设城发展
            Status = Game.Data.TaskStatus.Running;
        }
        #region Auto Properties
        public int Id { get; private set; }
        public string Name { get; private set; }
        public TaskType Type { get; private set; }
        public short RelatedCityId { get; set; }
        public short RelatedGeneralId { get; set; }
        public short RelatedEquipmentId { get; set; }
        public string StartComment { get; set; }
        public string SuccessComment { get; set; }
        public string FailComment { get; set; }
        public YearMonth StartTime { get; private set; }
        public YearMonth EndTime { get; set; }
        public TaskReward Reward { get; set; }
        public TaskStatus Status { get; set; }
        #endregion Auto Properties
    }
}
