/*
 * A duel between two generals, the player's on the left and the other on the right, held in
 * Current for the Duel scene. Each turn both roll action points (CoreMethod.Duel_GetActionPoint)
 * and the higher acts: a blow (attack, heavy, critical through CoreMethod.Duel_GetDamage), a call to
 * give in (Duel_Induce), an attempt to flee (Duel_Flee), or a guard that makes the next blows miss
 * more often. It ends when one general's stamina runs out (he escapes or falls by
 * Fight_FleeFromDead) or he flees, leaves or is taken; the other is the Winner.
 */
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    public class Duel
    {
        public static Duel Current;

        /// <summary>
        /// Hit chance taken off the blows aimed at a general who guards (Surround), until he acts
        /// again.
        /// </summary>
        private const int GUARD_HIT_RATE = 40;

        private DuelGeneral _guarding;

        public Duel(General playerGeneral, General aiGeneral)
        {
            PlayerGeneral = new DuelGeneral(this, playerGeneral, DuelSide.Left);
            AIGeneral = new DuelGeneral(this, aiGeneral, DuelSide.Right);
        }

        public DuelGeneral PlayerGeneral { get; private set; }
        public DuelGeneral AIGeneral { get; private set; }
        public DuelGeneral[] AllGenerals { get { return new[] {PlayerGeneral, AIGeneral}; } }
        public DuelGeneral Winner { get; private set; }
        public int Turn { get; private set; }
        public DuelSide CurrentActionSide { get; set; }

        public static DuelSide GetOpponentSide(DuelSide side)
        {
            return side == DuelSide.Left ? DuelSide.Right : side == DuelSide.Right ? DuelSide.Left : DuelSide.None;
        }

        public DuelGeneral GetGeneralBySide(DuelSide side)
        {
            return AllGenerals.FirstOrDefault(g => g.Side == side);
        }

        public void Start()
        {
            Turn = 0;
            Winner = null;
            SkillLogic.ApplyDuelStart(this);
            _nextTurn();
        }

        /// <summary>
        /// The side with more action points acts; a tie goes to the player.
        /// </summary>
        public void JudgeAttackSide()
        {
            CurrentActionSide = PlayerGeneral.ActionPoint >= AIGeneral.ActionPoint ? PlayerGeneral.Side : AIGeneral.Side;
        }

        private void _nextTurn()
        {
            Turn++;
            foreach (var general in AllGenerals) general.ActionPoint = CoreMethod.Duel_GetActionPoint(general);
            JudgeAttackSide();
            SkillLogic.ApplyDuelTurn(this);
        }

        /// <summary>
        /// The general whose turn it is carries out command; returns what happened. Item is refused
        /// and costs no turn, since a duel carries no items.
        /// </summary>
        public string PerformCommand(DuelCommand command)
        {
            if (Winner != null) return string.Empty;
            var actor = GetGeneralBySide(CurrentActionSide);
            var target = actor.OpponentGeneral;
            var name = actor.General.Data.Name;
            var targetName = target.General.Data.Name;
            if (command == DuelCommand.Item) return name + "没有可用的道具";

            if (_guarding == actor)
            {
                foreach (var rate in actor.CommandDamageRate.Values) rate.DefenceHitRate -= GUARD_HIT_RATE;
                _guarding = null;
            }

            string message;
            switch (command)
            {
                case DuelCommand.Induce:
                    float percent;
                    target.Status = CoreMethod.Duel_Induce(actor, target, out percent);
                    message = target.Status == FightUnitStatus.Capture ? string.Format("{0}被{1}说服,束手就擒", targetName, name)
                        : target.Status == FightUnitStatus.Leave ? string.Format("{0}听了{1}的话,离开了战场", targetName, name)
                        : target.Status == FightUnitStatus.Flee ? string.Format("{0}心生动摇,逃走了", targetName)
                        : string.Format("{0}不为{1}所动", targetName, name);
                    break;
                case DuelCommand.Flee:
                    CoreMethod.Duel_Flee(actor, target);
                    message = actor.Status == FightUnitStatus.Flee ? name + "逃走了"
                        : actor.Status == FightUnitStatus.Capture ? name + "逃跑失败,被擒" : name + "没能逃脱";
                    break;
                case DuelCommand.Surround:
                    _guarding = actor;
                    foreach (var rate in actor.CommandDamageRate.Values) rate.DefenceHitRate += GUARD_HIT_RATE;
                    message = name + "严加防守";
                    break;
                default:
                    int damage, returnDamage;
                    var hit = CoreMethod.Duel_GetDamage(actor, target, command, out damage, out returnDamage);
                    target.General.CurrentStamina = GameMath.Clamp(target.General.CurrentStamina - damage, 0, 99999);
                    if (returnDamage > 0) actor.General.CurrentStamina = GameMath.Clamp(actor.General.CurrentStamina - returnDamage, 0, 99999);
                    message = hit ? string.Format("{0}击中{1},造成{2}点伤害", name, targetName, damage)
                        : returnDamage > 0 ? string.Format("{0}破绽百出,反受{1}点伤害", name, returnDamage)
                        : string.Format("{0}的攻击被{1}躲开了", name, targetName);
                    break;
            }

            foreach (var general in AllGenerals)
            {
                if (general.Status == FightUnitStatus.Active && general.General.CurrentStamina <= 0)
                    general.Status = CoreMethod.Fight_FleeFromDead(general.General) ? FightUnitStatus.Flee : FightUnitStatus.Dead;
            }
            var loser = AllGenerals.FirstOrDefault(g => g.Status != FightUnitStatus.Active);
            if (loser != null)
            {
                Winner = loser.OpponentGeneral;
                Winner.General.Data.Career.DuelWin += 1;
                if (loser.Status == FightUnitStatus.Dead) Winner.General.Data.Career.GeneralKill += 1;
                if (loser.Status == FightUnitStatus.Capture) Winner.General.Data.Career.GeneralCapture += 1;
                SkillLogic.ApplyDuelEnd(this);
            }
            else _nextTurn();
            return message;
        }
    }
}
