/*
 * State for one city command as it moves through checking, confirmation and execution: the order,
 * the acting city and general, the targets, the resource amounts, and the texts shown before and
 * after the order is carried out. CommandLogic reads and fills these fields. The step index walks
 * the order's CommandSteps starting from -1, which is before the first step.
 */
using System;
using Game.Data; 

namespace Game.Logic
{
    public class Command
    {
        /// <summary>
        /// The actor defaults to the city's leader and any general may be picked. The step index is
        /// set to -1, so CurrentStep reads None until a step begins.
        /// </summary>
        public Command(City city, GameOrder order)
        {

            NeedGeneralFilter = GeneralFilter.All;

            Order = order;
            CurrentCity = city;
            CurrentStepIndex = -1;
            CurrentGeneral = city.GetLeader();
        }

        /// <summary>
        /// 执行的命令
        /// </summary>
        public GameOrder Order { get; set; }

        /// <summary>
        /// 命令当前执行的步骤
        /// </summary>
        public int CurrentStepIndex { get; set; }

        /// <summary>
        /// 命令当前执行的步骤
        /// </summary>
        public CommandStep CurrentStep
        {
            get
            {
                // Indices out of range, including the starting -1, map to CommandStep.None instead
                // of throwing.
                if (CurrentStepIndex >= 0 && CurrentStepIndex < Order.CommandSteps.Length)
                    return (CommandStep)Order.CommandSteps[CurrentStepIndex];
                return CommandStep.None;
            }
        }

        /// <summary>
        /// 命令是否执行完毕
        /// </summary>
        public bool Completed
        {
            get
            {
                // True only when the index sits on the last step. With 3 steps that is index 2. An
                // order with no steps counts as completed at the starting -1, since -1 equals
                // Length - 1.
                return (Order.CommandSteps.Length - 1 == CurrentStepIndex);
            }
        }

        /// <summary>
        /// 命令执行的当前城市
        /// </summary>
        public City CurrentCity { get; set; }

        /// <summary>
        /// 命令执行人
        /// </summary>
        public General CurrentGeneral { get; set; }

        /// <summary>
        /// 命令执行的目标城市
        /// </summary>
        public City TargetCity { get; set; }

        /// <summary>
        /// 命令筛选武将的方式
        /// </summary>
        public GeneralFilter NeedGeneralFilter { get; set; }

        /// <summary>
        /// 命令执行的目标势力
        /// </summary>
        public Kingdom TargetKingdom { get; set; }

        /// <summary>
        /// 目标武将们
        /// </summary>
        public General[] TargetGenerals { get; set; }

        /// <summary>
        /// Set for purchase orders; Prepare reads its PlayerPrice and Name, and Perform buys it for
        /// the actor.
        /// </summary>
        public Equipment TargetEquipment { get; set; }

        public EquipmentType TargetEquipmentType { get; set; }

        /// <summary>
        /// Prepare rejects None, and Perform passes this mode on to GeneralLogic.ExchangeEquipment.
        /// </summary>
        public EquipmentExchangeMode ExchangeEquipment { get; set; }


        /// <summary>
        /// 命令执行的目标武将
        /// </summary>
        public General TargetGeneral { get; set; }

        /// <summary>
        /// 命令执行所需的资源
        /// </summary>
        public int NeedGold { get; set; }
        /// <summary>
        /// NeedFood, NeedTreasure and NeedArmy are read by Prepare for its text and by Perform as
        /// the amounts to use. Init presets NeedArmy for recruiting, and Init or Prepare compute
        /// NeedGold for some orders.
        /// </summary>
        public int NeedFood { get; set; }
        public int NeedTreasure { get; set; }
        public int NeedArmy { get; set; }

        /// <summary>
        /// 命令是否执行完毕
        /// </summary>
        public bool Performed { get; set; }

        /// <summary>
        /// 命令执行后得到的结果
        /// </summary>
        public Object Result { get; set; }

        /// <summary>
        /// 命令执行的描述信息
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 命令执行的结果信息
        /// </summary>
        public string ResultDescription { get; set; }

    }
}
