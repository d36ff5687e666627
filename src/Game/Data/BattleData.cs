/*
 * Holds one battle's state: the player's side, the attacker and defender corps, the stage, turn
 * counters and an optional task id. The target city is kept as an id and looked up through
 * GameData each time TargetCity is read.
 */
using System;

namespace Game.Data
{
    [Serializable]
    public class BattleData
    {
        #region Fields
        private short _targetCityId;
        #endregion Fields

        public BattleData(BattleSide playerSide, BattleCorpsData attacker, BattleCorpsData defender, short targetCityId)
        {
            PlayerSide = playerSide;
            Attacker = attacker;
            Defender = defender;
            _targetCityId = targetCityId;

            // Every new battle starts in deployment with both turn counters at zero. TaskId keeps
            // its default of 0.
            Stage = BattleStage.Deployment;
            Turn = 0;
            CastleFight = 0;
        }

        #region Auto Properties
        /// <summary>
        /// 到底该显示什么
        /// </summary>
        public BattleSide PlayerSide { get; private set; }

        /// <summary>
        /// 攻击方
        /// </summary>
        public BattleCorpsData Attacker { get; private set; }

        /// <summary>
        /// 防御方
        /// </summary>
        public BattleCorpsData Defender { get; private set; }

        /// <summary>
        /// 战斗阶段
        /// </summary>
        public BattleStage Stage { get; set; }

        /// <summary>
        /// 多少回合
        /// </summary>
        public short Turn { get; set; }

        /// <summary>
        /// 城内追加的回合
        /// </summary>
        public short CastleFight { get; set; }

        /// <summary>
        /// 由任务触发的战斗
        /// </summary>
        public int TaskId { get; set; }
        #endregion Auto Properties

        public City TargetCity
        {
            get
            {
                // No City object is stored, so each read reflects the current city table.
                return GameData.GetCityById(_targetCityId);
            }
        }
    }
}
