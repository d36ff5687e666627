/*
 * Drives the command panel for the selected army in a battle. Each button writes
 * BattleLogic.CurrentCommand and then either opens a confirmation at once or shows only Back plus
 * a picker (retreat city, equipment, strategy or marked targets), whose callback leads to
 * ShowConfirm. ShowConfirm records the acting army in _currentArmy, so it must run before
 * _confirm, which reads that field. _confirm dispatches on the same CurrentCommand and usually
 * plays an event result whose completion calls _finalizeCommand, which applies gold, equipment,
 * stamina, retreat or task changes. Move and Strategy are handed to BattleInstance with their own
 * callbacks and never reach _finalizeCommand.
 */
using System;
using System.Linq;
using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Game;

public class BattleCommandController : MonoBehaviour
{
    /// <summary>
    /// The button and setting transforms below are looked up by child name in Awake, and the panel
    /// shows or hides a command by toggling its GameObject.
    /// </summary>
    private Transform _btnMove;

    private Transform _btnAttack;

    private Transform _btnStrategy;

    private Transform _btnWait;

    private Transform _btnFlee;

    private Transform _btnDeployment;

    private Transform _btnConfirm;

    private Transform _btnBack;

    private Transform _btnShop;

    private Transform _btnHospital;

    private Transform _btnSchool;

    private Transform _btnSearch;

    private Transform _setting;

    /// <summary>
    /// Retreat destination set in _selectFleeCity. The Flee branches of ShowConfirm and _confirm
    /// read its Name, so it must be set before either runs.
    /// </summary>
    private City _fleeCity;

    /// <summary>
    /// Item picked in selectEquipment. The Shop branches of ShowConfirm, _confirm and
    /// _finalizeCommand all read it.
    /// </summary>
    private Equipment _equipment;

    /// <summary>
    /// Acting army recorded by ShowConfirm. _confirm and _finalizeCommand act on this field rather
    /// than reading the selection again.
    /// </summary>
    private BattleArmy _currentArmy;

    /// <summary>
    /// Every named child must exist and carry a Button. Otherwise GetComponent on a null Transform
    /// throws, and the buttons after it get no listener.
    /// </summary>
    private void Awake()
    {
        _btnMove = transform.Find("btnMove");
        _btnAttack = transform.Find("btnAttack");
        _btnStrategy = transform.Find("btnStrategy");
        _btnWait = transform.Find("btnWait");
        _btnFlee = transform.Find("btnFlee");
        _btnDeployment = transform.Find("btnDeployment");
        _btnConfirm = transform.Find("btnConfirm");
        _btnBack = transform.Find("btnBack");
        _btnShop = transform.Find("btnShop");
        _btnHospital = transform.Find("btnHospital");
        _btnSchool = transform.Find("btnSchool");
        _btnSearch = transform.Find("btnSearch");
        _setting = transform.Find("Setting");
        _btnMove.GetComponent<Button>().onClick.AddListener(_performMoveCommand);
        _btnAttack.GetComponent<Button>().onClick.AddListener(_performAttackCommand);
        _btnStrategy.GetComponent<Button>().onClick.AddListener(_performStrategyCommand);
        _btnWait.GetComponent<Button>().onClick.AddListener(_performWaitCommand);
        _btnFlee.GetComponent<Button>().onClick.AddListener(_performFleeCommand);
        _btnDeployment.GetComponent<Button>().onClick.AddListener(FinishDeployment);
        // Confirm and Back are shared by every command. What they do depends on
        // BattleLogic.CurrentCommand and the selected army at the moment of the click.
        _btnConfirm.GetComponent<Button>().onClick.AddListener(_confirm);
        _btnBack.GetComponent<Button>().onClick.AddListener(_back);
        _btnShop.GetComponent<Button>().onClick.AddListener(_performShopCommand);
        _btnHospital.GetComponent<Button>().onClick.AddListener(_performHospitalCommand);
        _btnSchool.GetComponent<Button>().onClick.AddListener(_performSchoolCommand);
        _btnSearch.GetComponent<Button>().onClick.AddListener(_performSearchCommand);
        _setting.GetComponent<Button>().onClick.AddListener(_showSetting);
    }

    /// <summary>
    /// Deployment phase: only the finish-deployment button stays visible, and clicking it starts
    /// the battle through FinishDeployment.
    /// </summary>
    internal void ShowForDeployment(BattleArmy army)
    {
        HideAllCommands();
        _btnDeployment.gameObject.SetActive(true);
        BattleInstance.ShowArmyMessage(army, "请重新部署我的位置");
    }

    /// <summary>
    /// Rebuilds the panel for the given army. Everything is hidden first, so on the opponent's turn
    /// no command is shown and only a waiting message appears.
    /// </summary>
    internal void ShowForGeneral(BattleArmy army)
    {
        var terrain = army.Terrain;
        HideAllCommands();
        var battle = BattleLogic.Current;
        if (BattleLogic.GetCurrentSide() == battle.PlayerSide)
        {
            _btnMove.gameObject.SetActive(true);
            _btnAttack.gameObject.SetActive(true);
            _btnStrategy.gameObject.SetActive(true);
            _btnWait.gameObject.SetActive(true);
            // Flee is offered only when the army reports CanFlee.
            if (army.CanFlee)
            {
                _btnFlee.gameObject.SetActive(true);
            }
            // Terrain-bound commands: an army on TerrainType.Weapon sees Shop, one on Hopital sees
            // Hospital, and one on School sees School.
            _btnShop.gameObject.SetActive(terrain == TerrainType.Weapon);
            _btnHospital.gameObject.SetActive(terrain == TerrainType.Hopital);
            _btnSchool.gameObject.SetActive(terrain == TerrainType.School);
            // Search needs a battle task of type SearchGeneral and the army standing on Mounain or
            // Forest terrain. With no task at all, the null check short-circuits the rest of the
            // test.
            _btnSearch.gameObject.SetActive(battle.BattleTask != null &&
                                            battle.BattleTask.Type == TaskType.SearchGeneral &&
                                            (terrain == TerrainType.Mounain || terrain == TerrainType.Forest));
            BattleInstance.ShowArmyMessage(army, "大人,请下达本回合命令");
        }
        else
        {
            BattleInstance.ShowArmyMessage(army, "大人,对方部队正在行动中");
        }
    }

    /// <summary>
    /// targetArmy is stored as TargetArmy even when it is null, so a confirm for a command without a
    /// target clears any earlier one. The caller sets CurrentCommand first. Flee needs _fleeCity,
    /// Shop needs _equipment, and Strategy and Attack need a non-null targetArmy.
    /// </summary>
    internal void ShowConfirm(BattleArmy currentArmy, BattleArmy targetArmy = null)
    {
        _currentArmy = currentArmy;
        _currentArmy.TargetArmy = targetArmy;
        HideAllCommands();
        _btnConfirm.gameObject.SetActive(true);
        _btnBack.gameObject.SetActive(true);
        // Beside Confirm, Back sits at local x -73, while ShowBackOnly places it at -142. The y
        // position is kept in both cases.
        _btnBack.localPosition = new Vector3(-73, _btnBack.localPosition.y);
        var message = string.Empty;
        switch (BattleLogic.CurrentCommand)
        {
            case BattleCommand.Wait:
                message = "是否全军待命,静观对方如何行动?";
                break;
            case BattleCommand.Flee:
                // A leader's retreat names the whole army, while any other army names only its
                // general.
                message = string.Format("是否确认{0}向{1}撤退?",
                    currentArmy.IsLeader ? GameUI.Success("全军") : GameUI.Success(currentArmy.General.Data.Name),
                    GameUI.Warning(_fleeCity.Name));
                break;
            case BattleCommand.Move:
                message = "是否确认移动到这里?";
                break;
            case BattleCommand.Strategy:
                var strategyName = BattleStrategyLogic.CurrentStrategy.GetDescription();
                message = string.Format("是否确认对{0}释放{1}?", GameUI.Warning(targetArmy.General.Data.Name), GameUI.Danger(strategyName));
                break;
            case BattleCommand.Attack:
                message = string.Format("是否确认对{0}发起进攻?", GameUI.Danger(targetArmy.General.Data.Name));
                break;
            case BattleCommand.Shop:
                // Picks the general's currently equipped armor or weapon, matching the kind of
                // item being bought.
                var oldEquipment = _equipment.isArmor
                    ? currentArmy.General.Data.GetArmor()
                    : currentArmy.General.Data.GetWeapon();
                message = string.Format("是否确认购买装备{0}?", GameUI.Success(_equipment.Name),
                    GameUI.Warning(oldEquipment.Name));
                break;
            case BattleCommand.School:
                message = string.Format("是否让{0}在这里寻求名师的指点?", GameUI.Success(currentArmy.General.Data.Name));
                break;
            case BattleCommand.Hospital:
                // The hospital fee is a fixed 50 gold, matching the check in
                // _performHospitalCommand and the deduction in _finalizeCommand.
                message = string.Format("是否花{0}金让{1}接受治疗?", GameUI.Warning(50), GameUI.Success(currentArmy.General.Data.Name));
                break;
            case BattleCommand.Search:
                message = string.Format("发现了神秘的身影，是否前去拜访?");
                break;
        }
        BattleInstance.ShowOnlyMessage(message);
    }

    /// <summary>
    /// Used while waiting for a choice on the field or in a selector. Only Back remains, and
    /// pressing it calls _back.
    /// </summary>
    internal void ShowBackOnly(string message)
    {
        HideAllCommands();
        _btnBack.gameObject.SetActive(true);
        _btnBack.localPosition = new Vector3(-142, _btnBack.localPosition.y);
        BattleInstance.ShowOnlyMessage(message);
    }

    /// <summary>
    /// Also closes the retreat-city, equipment and strategy selectors, so changing or confirming a
    /// command leaves no picker open.
    /// </summary>
    internal void HideAllCommands()
    {
        BattleInstance.HideFleeCitySelect();
        BattleInstance.HideEquipmentSelect();
        BattleInstance.ToggleBattleStrategy(false);
        _btnMove.gameObject.SetActive(false);
        _btnAttack.gameObject.SetActive(false);
        _btnStrategy.gameObject.SetActive(false);
        _btnWait.gameObject.SetActive(false);
        _btnFlee.gameObject.SetActive(false);
        _btnDeployment.gameObject.SetActive(false);
        _btnConfirm.gameObject.SetActive(false);
        _btnBack.gameObject.SetActive(false);
        _btnShop.gameObject.SetActive(false);
        _btnHospital.gameObject.SetActive(false);
        _btnSchool.gameObject.SetActive(false);
        _btnSearch.gameObject.SetActive(false);
    }

    /// <summary>
    /// Wait needs no further choice, so it goes straight to confirmation.
    /// </summary>
    private void _performWaitCommand()
    {
        BattleLogic.CurrentCommand = BattleCommand.Wait;
        ShowConfirm(BattleLogic.GetSelectedBattleArmy());
    }

    private void _performFleeCommand()
    {
        BattleLogic.CurrentCommand = BattleCommand.Flee;
        // ShowBackOnly must come before the selector opens, because its HideAllCommands closes the
        // retreat-city selector. The chosen city, or null, comes back through _selectFleeCity.
        ShowBackOnly("请选择撤退的城市?");
        BattleInstance.ShowFleeCitySelect(BattleLogic.GetSelectedBattleArmy(), _selectFleeCity);
    }

    private void _performMoveCommand()
    {
        BattleLogic.CurrentCommand = BattleCommand.Move;
        // ShowPath reports whether any destination exists. On false the message says the army
        // cannot move, and only Back is left.
        var result = BattleInstance.ShowPath();
        ShowBackOnly(result ? "请选择移动的目标地?" : GameUI.Danger("目前部队无法移动！"));
    }

    private void _performAttackCommand()
    {
        BattleLogic.CurrentCommand = BattleCommand.Attack;
        var currentArmy = BattleLogic.GetSelectedBattleArmy();
        // Attack needs at least 2 action points. With 1 or 0 the command stops here, although
        // CurrentCommand is already set to Attack.
        if (currentArmy.ActionPoint < 2)
        {
            BattleInstance.ShowOnlyMessage(GameUI.Warning("没有足够的行动力进行攻击!"));
            return;
        }
        // Only adjacent enemies that report CanAttack count. With exactly one, the confirm opens
        // with it as the target. With two or more, each is Marked and only Back is shown. With
        // none, a warning appears.
        var battleArmies = BattleFieldLogic.GetAroundEnemyArmies(currentArmy).Where((BattleArmy a) => a.CanAttack).ToArray();
        if (battleArmies.Length == 1)
        {
            ShowConfirm(currentArmy, battleArmies[0]);
            return;
        }
        if (battleArmies.Length > 1)
        {
            foreach(var army in battleArmies)
            {
                army.Marked = true;
            }
            ShowBackOnly("请选择攻击的目标?");
            return;
        }
        BattleInstance.ShowOnlyMessage(GameUI.Warning("周围没有敌人可以攻击!"));
    }

    private void _performStrategyCommand()
    {
        BattleLogic.CurrentCommand = BattleCommand.Strategy;
        // The strategy panel is opened after ShowBackOnly, because ShowBackOnly calls
        // HideAllCommands, which would close the panel again.
        ShowBackOnly("请选择施放计策?");
        BattleInstance.ToggleBattleStrategy(true);
    }

    private void _performShopCommand()
    {
        BattleLogic.CurrentCommand = BattleCommand.Shop;
        // As with Flee, the equipment selector opens after ShowBackOnly. The chosen id comes back
        // through selectEquipment.
        ShowBackOnly("请选择需要购买的装备?");
        var army = BattleLogic.GetSelectedBattleArmy();
        BattleInstance.ShowEquipmentSelect(army.General.Data, selectEquipment);
    }

    private void _performSchoolCommand()
    {
        BattleLogic.CurrentCommand = BattleCommand.School;
        ShowConfirm(BattleLogic.GetSelectedBattleArmy());
    }

    private void _performHospitalCommand()
    {
        var army = BattleLogic.GetSelectedBattleArmy();
        // Gold is checked up front here. A corps with fewer than 50 gold gets a warning, and
        // CurrentCommand is left unchanged.
        if (army.Corps.Gold < 50)
        {
            BattleInstance.ShowOnlyMessage(GameUI.Warning("没有足够的经费进行治疗!"));
            return;
        }
        BattleLogic.CurrentCommand = BattleCommand.Hospital;
        ShowConfirm(BattleLogic.GetSelectedBattleArmy());
    }

    private void _performSearchCommand()
    {
        // The panel stays hidden while SearchForTask runs. A true result leads to the confirm
        // step, while false puts the normal command panel back for the same army.
        HideAllCommands();
        var currentArmy = BattleLogic.GetSelectedBattleArmy();
        BattleInstance.SearchForTask(currentArmy, (bool result) =>
        {
            if (result)
            {
                BattleLogic.CurrentCommand = BattleCommand.Search;
                ShowConfirm(BattleLogic.GetSelectedBattleArmy());
            }
            else
            {
                ShowForGeneral(currentArmy);
            }
        });
    }

    /// <summary>
    /// Runs the recorded CurrentCommand against _currentArmy. Wait finalizes at once. Flee, Attack,
    /// Shop, Hospital, School and Search play an event result and finalize when it completes. Move
    /// and Strategy pass their own callbacks instead.
    /// </summary>
    private void _confirm()
    {
        HideAllCommands();
        var message = string.Empty;
        switch (BattleLogic.CurrentCommand)
        {
            case BattleCommand.Wait:
                _finalizeCommand();
                break;
            case BattleCommand.Flee:
                message = string.Format("<color=red>{0}</color>向<color=orange>{1}</color>撤退了",
                    _currentArmy.IsLeader ? "全军" : _currentArmy.General.Data.Name,
                    _fleeCity.Name);
                BattleInstance.ShowEventResult(BattleEvent.ArmyFlee, message, _finalizeCommand);
                break;
            case BattleCommand.Move:
                BattleInstance.StartMove(null, BattleInstance.MoveToCurrentArmy);
                break;
            case BattleCommand.Attack:
                message = string.Format("<color=lime>{0}</color>向<color=orange>{1}</color>发起了进攻",
                    _currentArmy.General.Data.Name, _currentArmy.TargetArmy.General.Data.Name);
                BattleInstance.ShowEventResult(BattleEvent.ArmyAttack, message, _finalizeCommand);
                break;
            case BattleCommand.Strategy:
                BattleInstance.ShowStrategyEffect(_currentArmy, BattleStrategyLogic.CurrentStrategy,
                    BattleInstance.ShowCurrentArmy);
                break;
            case BattleCommand.Shop:
                // Gold is compared with PlayerPrice here and again in _finalizeCommand before it
                // is deducted. If the corps is short, only an army message is shown and nothing is
                // bought.
                if (_currentArmy.Corps.Gold >= _equipment.PlayerPrice)
                {
                    message = string.Format("<color=lime>{0}</color>获得了<color=orange>{1}</color>",
                        _currentArmy.General.Data.Name, _equipment.Name);
                    BattleInstance.ShowEventResult(BattleEvent.GetWeapon, message, _finalizeCommand);
                }
                else
                {
                    BattleInstance.ShowArmyMessage(_currentArmy, GameUI.Danger("部队没有携带足够的金!"));
                }
                break;
            case BattleCommand.Hospital:
                // Treatment goes ahead only when current stamina is below the maximum. For
                // example, 60 of 100 qualifies, while 100 of 100 shows the not-wounded message and
                // takes no gold.
                if (_currentArmy.General.CurrentStamina < _currentArmy.General.Stamina)//需要治疗
                {
                    message = string.Format("<color=lime>{0}</color>获得了全面治疗", _currentArmy.General.Data.Name);
                    BattleInstance.ShowEventResult(BattleEvent.Cure, message, _finalizeCommand);
                }
                else
                {
                    BattleInstance.ShowArmyMessage(_currentArmy, GameUI.Danger("该武将并未受伤!"));
                }
                break;
            case BattleCommand.School:
                message = string.Format("<color=lime>{0}</color>获得了名师的指点", _currentArmy.General.Data.Name);
                BattleInstance.ShowEventResult(BattleEvent.Study, message, _finalizeCommand);
                break;
            case BattleCommand.Search:
                BattleInstance.ShowEventResult(BattleEvent.Search, "拜访神秘的英雄", _finalizeCommand);
                break;
        }
    }

    /// <summary>
    /// Used by Back and by the attack finalization. It hands the currently selected army to
    /// BattleInstance.SelectBattleArmy.
    /// </summary>
    private void _back()
    {
        var army = BattleLogic.GetSelectedBattleArmy();
        BattleInstance.SelectBattleArmy(army);
    }

    /// <summary>
    /// Hides its own button and starts the battle through BattleController.
    /// </summary>
    private void FinishDeployment()
    {
        _btnDeployment.gameObject.SetActive(false);
        BattleInstance.BattleController.StartBattle();
    }

    private void _selectFleeCity(City city)
    {
        // A null city means no retreat destination exists. The warning replaces the message, and
        // the back-only state remains.
        if (city != null)
        {
            _fleeCity = city;
            ShowConfirm(BattleLogic.GetSelectedBattleArmy());
        }
        else
        {
            BattleInstance.ShowOnlyMessage(GameUI.Danger("我们已经无路可退!"));
        }
    }

    private void selectEquipment(short id)
    {
        _equipment = GameData.GetEquipmentById(id);
        // An id with no matching equipment is ignored, and the selector state is left as it is.
        if (_equipment != null)
        {
            ShowConfirm(BattleLogic.GetSelectedBattleArmy());
        }
    }

    /// <summary>
    /// Applies the confirmed command once its event result has finished. Only the Wait branch ends
    /// the turn here; the other branches update state and show messages.
    /// </summary>
    private void _finalizeCommand()
    {
        var battle = BattleLogic.Current;
        var command = BattleLogic.CurrentCommand;
        switch (command)
        {
            case BattleCommand.Wait:
                BattleLogic.EndTurn();
                break;
            case BattleCommand.Flee:
                // A leader's retreat sends the whole corps to _fleeCity. Otherwise only this army
                // leaves, and MoveToMyLeader is called afterwards.
                if (_currentArmy.IsLeader)
                {
                    _currentArmy.Corps.Flee(_fleeCity);
                    BattleInstance.ShowOnlyMessage(GameUI.Danger("我军全军撤退!"));
                }
                else
                {
                    _currentArmy.Flee(_fleeCity);
                    BattleInstance.MoveToMyLeader();
                }
                break;
            case BattleCommand.Attack:
                // The selection is refreshed through _back before StartFight is called with the
                // stored attacker and its TargetArmy.
                _back();
                BattleInstance.StartFight(_currentArmy, _currentArmy.TargetArmy);
                break;
            case BattleCommand.Shop:
                // Checked again at apply time. For example, 300 gold and a price of 120 leave 180,
                // and the item is handed to the general through ToGeneral.
                if (_currentArmy.Corps.Gold >= _equipment.PlayerPrice)
                {
                    _currentArmy.Corps.Gold -= _equipment.PlayerPrice;
                    _equipment.ToGeneral(_currentArmy.General.Data);
                    BattleInstance.ShowArmyMessage(_currentArmy, "获得装备" + GameUI.Success(_equipment.Name + "!"));
                }
                break;
            case BattleCommand.Hospital:
                // The 50 gold fee was checked in _performHospitalCommand. For example, 120 gold
                // becomes 70, and then Restore is called on the general.
                _currentArmy.Corps.Gold -= 50;
                _currentArmy.General.Restore();
                BattleInstance.ShowArmyMessage(_currentArmy, "我的体力回复了!");
                break;
            case BattleCommand.School:
                // General_DeepStudy returns the resulting intelligence value, which is shown in
                // the army's message.
                var intelligence = CoreMethod.General_DeepStudy(_currentArmy.General.Data);
                BattleInstance.ShowArmyMessage(_currentArmy, "该武将的智力提升到" + GameUI.Success(intelligence) + "!");
                break;
            case BattleCommand.Search:
                // Reads the same BattleTask that ShowForGeneral tested before offering Search,
                // along with the battle's TaskArmy.
                var task = battle.BattleTask;
                var taskArmy = battle.TaskArmy;
                var generalData = _currentArmy.General.Data;
                // GainGeneral and GainSkill4 are tested separately, so any other reward type does
                // nothing here.
                if (task.Reward == TaskReward.GainGeneral)
                {
                    if (GameTaskLogic.CompleteTask(task, _currentArmy.General.Data, taskArmy.General.Data))
                    {
                        // On success the task army is placed on a random adjacent point with no
                        // army on it, activated and drawn on the field. It then speaks its success
                        // line, after which ShowArmy is called for it.
                        var empty = BattleFieldLogic.GetAroundPoints(_currentArmy.Location)
                            .Where(p => BattleFieldLogic.GetArmyByPoint(p) == null);
                        var point = GameMath.RandomItem(empty);
                        taskArmy.Location = point;
                        taskArmy.SetActive();
                        BattleInstance.BattleFieldController.PlaceArmy(taskArmy);
                        BattleInstance.ShowArmyMessage(taskArmy, battle.BattleTask.SuccessComment,
                            () => { BattleInstance.ShowArmy(taskArmy, true); }, 2f, true);
                    }
                    else
                    {
                        BattleInstance.ShowArmyMessage(_currentArmy, task.FailComment);
                    }
                }
                // The skill is chosen only after the task army's success line finishes.
                // CompleteTask then decides whether the chosen skill is learned or the fail
                // comment is shown.
                if (task.Reward == TaskReward.GainSkill4)
                {
                    BattleInstance.ShowArmyMessage(taskArmy, battle.BattleTask.SuccessComment,
                       () =>
                       {
                            BattleInstance.ShowSkillSelect(_currentArmy, SkillSelect.SkillLevel.Normal, 500, (Skill skill) =>
                           {
                               if (GameTaskLogic.CompleteTask(task, _currentArmy.General.Data, skill))
                               {
                                   BattleInstance.ShowArmyMessage(_currentArmy, string.Format("我学会了{0}技能!!", GameUI.Success(skill.Name)));
                               }
                               else
                               {
                                   BattleInstance.ShowArmyMessage(taskArmy, task.FailComment);
                               }
                           });
                       });
                }
                break;
        }
    }

    /// <summary>
    /// Opens the settings UI with the "Battle" key. It leaves the command state and CurrentCommand
    /// untouched.
    /// </summary>
    private void _showSetting()
    {
        GameUI.ShowSetting("Battle", true);
    }
}
