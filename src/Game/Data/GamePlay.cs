/*
 * The game in play: the scenario, the calendar (Month runs 1 to 12 from the scenario's start year),
 * the player's kingdom, whose turn it is, the command books left this turn, the running tasks and
 * the kingdoms (the same list GameData holds). PassYear and PassMonth count from the start;
 * PlayTime adds up the seconds played, also across saves.
 */
using System;
using System.Collections.Generic;
using Game.Logic;

namespace Game.Data
{
    [Serializable]
    public class GamePlay
    {
        [NonSerialized]
        private float? _playSince;

        private double _playSeconds;

        public GamePlay()
        {
            Month = 1;
            Status = GamePlayStatus.Running;
            Tasks = new List<GameTask>();
            Kingdoms = new List<Kingdom>();
            CurrentMonthAttackCityIDs = new List<short>();
        }

        public short ScenarioId { get; set; }

        public string ScenarioName { get; set; }

        public short StartYear { get; set; }

        public int Year { get; set; }

        public int Month { get; set; }

        public Difficulty Difficulty { get; set; }

        public GamePlayStatus Status { get; set; }

        public Kingdom PlayerKingdom { get; set; }

        public Kingdom CurrentKingdom { get; set; }

        /// <summary>Ids of the kingdoms in this month's turn order.</summary>
        public short[] CurrentKingdomQueue { get; set; }

        public int CurrentKingdomIndex { get; set; }

        /// <summary>命令书: commands left to the kingdom whose turn it is.</summary>
        public int CommandCount { get; set; }

        public int AdventureCount { get; set; }

        public short TargetKingdomId { get; set; }

        public List<short> CurrentMonthAttackCityIDs { get; set; }

        public List<GameTask> Tasks { get; set; }

        public List<Kingdom> Kingdoms { get; set; }

        public YearMonth CurrentYearMonth
        {
            get { return new YearMonth(Year, Month); }
        }

        public int PassYear
        {
            get { return Year - StartYear; }
        }

        public int PassMonth
        {
            get { return PassYear * 12 + Month - 1; }
        }

        /// <summary>Seconds played; each read adds the time since the last one.</summary>
        public int PlayTime
        {
            get
            {
                var now = UnityEngine.Time.realtimeSinceStartup;
                if (_playSince != null) _playSeconds += now - _playSince.Value;
                _playSince = now;
                return (int)_playSeconds;
            }
        }
    }
}
