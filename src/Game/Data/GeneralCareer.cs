/*
 * An officer's record of deeds: kills, captures, wins and successes, counted as the game goes.
 * Four1General marks an officer created with all base stats at 1.
 */
using System;

namespace Game.Data
{
    [Serializable]
    public class GeneralCareer
    {
        public int ArmyKillByFight;
        public int ArmyKillByStategy;
        public int GeneralKill;
        public int GeneralCapture;
        public int FightWin;
        public int DuelWin;
        public int BattleWin;
        public int StrategySuccess;
        public int Development;
        public int DiplomacySuccess;
        public bool Four1General;
    }
}
