/*
 * Runs the battle screen through static state that InitInstance fills from the "BattleRoot/Battle"
 * hierarchy, so InitInstance must run before any other member. StartFight hides the battle and
 * opens the Fight scene. EndFight reads the fight's outcome and either ends the battle because a
 * leader fell, or charges action points and hands control on through AfterFight. The mission
 * methods read BattleLogic.Current.BattleTask and TaskArmy and always end by invoking the caller's
 * callback, so the turn flow can continue. Strategy casts keep their caster, damages and callback
 * in static fields until the effect animation calls back, so only one cast can be pending at a
 * time.
 */
using UnityEngine;
using Game.Logic;
using Game.Data;
using Game.Core;
using Game;
using System;
using System.Linq;

/// <summary>
/// Holds no per-battle data of its own besides panel references and the pending strategy state;
/// game rules live in BattleLogic, BattleStrategyLogic and related classes, and this class
/// sequences their UI.
/// </summary>
static class BattleInstance
{
    /// <summary>
    /// Panel transforms and controllers stay null until InitInstance runs, and every other method
    /// dereferences them without checks.
    /// </summary>
    static Transform _battle;
    private static Transform _battleAnnounce;
    private static Transform _battleCommand;
    private static Transform _battleEvent;
    private static Transform _battleMessage;
    private static Transform _battleStrategy;
    private static Transform _equipmentSelect;
    private static Transform _battleResult;
    private static Transform _generalSelect;

    private static BattleCommandController _battleCommandController;
    private static BattleMessageController _battleMessageController;
    private static BattleEventController _battleEventController;
    private static BattleFleeCitySelectController _battleFleeCitySelectController;
    private static EquipmentSelectController _equipmentSelectController;
    private static BattleResultController _battleResultController;
    private static GeneralSelectController _generalSelectController;

    private static GameBaseController _baseController;

    private static SkillSelect _skillSelectCtrl;

    /// <summary>
    /// Public so other battle components can reach the field and its controllers; these are also
    /// assigned only in InitInstance.
    /// </summary>
    public static Transform BattleField;
    public static BattleController BattleController;
    public static BattleFieldController BattleFieldController;
    #region init instance
    /// <summary>
    /// GameObject.Find only returns active objects, so "BattleRoot/Battle" must be active here. A
    /// renamed or missing child makes Find return null, and the chained GetComponent then throws.
    /// </summary>
    public static void InitInstance()
    {
        _battle = GameObject.Find("BattleRoot/Battle").transform;
        BattleField = _battle.Find("Map/Viewport/BattleField");

        _battleAnnounce = _battle.Find("BattleAnnounce");
        _battleCommand = _battle.Find("BattleCommand");
        _battleEvent = _battle.Find("BattleEventResult");
        _battleMessage = _battle.Find("BattleMessage");
        _battleStrategy = _battle.Find("BattleStrategy");
        _equipmentSelect = _battle.Find("EquipmentSelect");
        _battleResult = _battle.Find("BattleResult");
        _generalSelect = _battle.Find("GeneralSelect");

        BattleController = _battle.GetComponent<BattleController>();
        BattleFieldController = BattleField.GetComponent<BattleFieldController>();

        _battleCommandController = _battleCommand.GetComponent<BattleCommandController>();
        _battleEventController = _battleEvent.GetComponent<BattleEventController>();
        _battleMessageController = _battleMessage.GetComponent<BattleMessageController>();
        _battleFleeCitySelectController = _battle.Find("BattleFleeCitySelect").GetComponent<BattleFleeCitySelectController>();
        _equipmentSelectController = _equipmentSelect.GetComponent<EquipmentSelectController>();
        _battleResultController = _battleResult.GetComponent<BattleResultController>();
        _generalSelectController = _generalSelect.GetComponent<GeneralSelectController>();

        _baseController = _battle.GetComponent<GameBaseController>();

        _skillSelectCtrl = _battle.Find("SkillSelect").GetComponent<SkillSelect>();
    }
    #endregion
    public static void ShowAnnounce()
    {
        _battleAnnounce.gameObject.SetActive(true);
    }

    public static void PlayMusic(bool play)
    {
        _baseController.ToggleAudio(play);
    }

    #region fight
    /// <summary>
    /// Order matters: music stops and the battle root is hidden before the new Fight becomes
    /// FightLogic.Current and the Fight scene is added with the battle object passed along.
    /// </summary>
    public static void StartFight(BattleArmy attacker, BattleArmy defender)
    {
        PlayMusic(false);
        _battle.gameObject.SetActive(false);
        FightLogic.Current = new Fight(attacker, defender);
        AlleriaScene.AddScene("Fight", _battle.gameObject);
    }

    /// <summary>
    /// Order of checks: castle counter, music back on, then player leader loss, then enemy leader
    /// loss (either ends the battle and returns), then the action-point charge and the per-general
    /// outcome message. Enemy outcomes are tested before the player's, so if both generals fall
    /// only the enemy message shows and toMyLeader stays false.
    /// </summary>
    public static void EndFight(Fight fight)
    {
        // Counts every fight fought inside the castle, whatever its result.
        if (fight.InCastle) BattleLogic.Current.CastleFight += 1;

        PlayMusic(true);

        BattleArmy army = fight.Attacker.BattleArmy;
        BattleArmy self = fight.PlayerArmy.BattleArmy;
        BattleArmy enemy = fight.AIArmy.BattleArmy;

        // A player leader who is captured, dead or fled ends the battle. The status text defaults
        // to the dead wording and is overwritten for captured or fled.
        if (self.IsLeader)
        {
            if (self.Status == BattleArmyStatus.Captured || self.Status == BattleArmyStatus.Dead || self.Status == BattleArmyStatus.Flee)
            {
                _battleCommandController.HideAllCommands();
                string statusName = "阵亡了";
                if (self.Status == BattleArmyStatus.Captured) statusName = "被俘虏";
                if (self.Status == BattleArmyStatus.Flee) statusName = "死里逃生";
                _battleMessageController.ShowGeneralMessage(self, string.Format("我方主将{0}{1},战役结束!", GameUI.Danger(self.General.Data.Name), GameUI.Warning(statusName)));

                // Only a captured or dead king triggers succession. A king who fled, and any
                // non-king leader, simply makes the corps flee.
                if (self.General.Data.IsKing)
                {
                    if (self.Status == BattleArmyStatus.Captured || self.Status == BattleArmyStatus.Dead)
                    {
                        _battleMessageController.ShowGeneralMessage(self, "君主已经" + statusName + ",请选择继任者继续我的梦想!");

                        // fallenGenerals holds the generals of this corps whose armies are
                        // captured or dead. Example: kingdom generals A, B and C, with A dead in
                        // this corps and B active, give candidates B and C.
                        var fallenGenerals = self.Corps.AllArmies.Where(a => a.Status == BattleArmyStatus.Captured || a.Status == BattleArmyStatus.Dead).Select(a => a.General.Data);
                        var kingGenerals = self.General.Data.GetKingdom().GetGenerals().Except(fallenGenerals).ToArray();
                        // Succession finishes asynchronously in alterKingAfterKingFailForPlayer
                        // once the player picks, and that handler also makes the player corps
                        // flee.
                        _generalSelectController.ShowForSelect(kingGenerals, alterKingAfterKingFailForPlayer, GeneralSelectMode.Single, 10);
                    }
                    else self.Corps.Flee();
                }
                else self.Corps.Flee();
                return;
            }
        }

        // A fallen enemy leader ends the battle by making the enemy corps flee; there is no
        // succession on the AI side.
        if (enemy.IsLeader)
        {
            if (enemy.Status == BattleArmyStatus.Captured || enemy.Status == BattleArmyStatus.Dead || enemy.Status == BattleArmyStatus.Flee)
            {
                _battleCommandController.HideAllCommands();
                string statusName = "阵亡了";
                if (enemy.Status == BattleArmyStatus.Captured) statusName = "被俘虏";
                if (enemy.Status == BattleArmyStatus.Flee) statusName = "死里逃生";
                _battleMessageController.ShowGeneralMessage(enemy, string.Format("敌方主将{0}{1},战役结束!", GameUI.Success(enemy.General.Data.Name), GameUI.Warning(statusName)));
                enemy.Corps.Flee();
                return;
            }
        }

        // The attacker pays 2 action points only when the battle goes on, because the leader
        // branches above return first.
        army.SpendActionPoint(2);

        if (enemy.Status == BattleArmyStatus.Captured)
        {
            // Enemy losses wait 1 second before AfterFight and keep control where it is; player
            // losses below wait 1.5 seconds and pass toMyLeader true.
            _battleMessageController.ShowGeneralMessage(self, string.Format("生擒对方武将{0}", GameUI.Success(enemy.General.Data.Name)), delegate
            {
                AfterFight(fight, false);
            }, 1f);
        }
        else if (enemy.Status == BattleArmyStatus.Dead)
        {
            _battleMessageController.ShowGeneralMessage(self, string.Format("对方武将{0}已经阵亡!", GameUI.Success(enemy.General.Data.Name)), delegate
            {
                AfterFight(fight, false);
            }, 1f);
        }
        else if (enemy.Status == BattleArmyStatus.Flee)
        {
            _battleMessageController.ShowGeneralMessage(self, string.Format("对方武将{0}死里逃生!", GameUI.Danger(enemy.General.Data.Name)), delegate
            {
                AfterFight(fight, false);
            }, 1f);
        }
        else if (self.Status == BattleArmyStatus.Captured)
        {
            _battleMessageController.ShowGeneralMessage(self, string.Format("我方武将{0}被对方生擒", GameUI.Danger(self.General.Data.Name)), delegate
            {
                AfterFight(fight, true);
            }, 1.5f);
        }
        else if (self.Status == BattleArmyStatus.Dead)
        {
            _battleMessageController.ShowGeneralMessage(self, string.Format("我方武将{0}已经阵亡!", GameUI.Danger(self.General.Data.Name)), delegate
            {
                AfterFight(fight, true);
            }, 1.5f);
        }
        else if (self.Status == BattleArmyStatus.Flee)
        {
            _battleMessageController.ShowGeneralMessage(self, string.Format("我方武将{0}死里逃生!", GameUI.Danger(self.General.Data.Name)), delegate
            {
                AfterFight(fight, true);
            }, 1.5f);
        }
        else
        {
            AfterFight(fight, false);
        }
    }

    /// <summary>
    /// Runs mission checks first, then passes the turn. On the AI side the next AI army acts; on
    /// the player side the view returns to the player leader only when the player's general fell.
    /// </summary>
    static void AfterFight(Fight fight, bool toMyLeader)
    {
        ProcessTaskAfterFight(fight, delegate
        {
            if (BattleLogic.GetCurrentSide() == BattleLogic.Current.AISide)
            {
                BattleController.ToNextAIArmy();
            }
            else if (toMyLeader)
            {
                MoveToMyLeader();
            }
        });
    }
    #endregion

    public static void ShowEventResult(BattleEvent eve, string message, System.Action callback)
    {
        _battleEventController.Show(eve, message, callback);
    }

    public static void CenterBattleField(Point position, bool forceCenter = true, System.Action callback = null)
    {
        BattleFieldController.CenterView(position, forceCenter, callback);
    }

    /// <summary>
    /// Ignored while an army is moving or when the army isn't active. Otherwise the army is always
    /// recorded with BattleLogic at the end, including when it is stunned or belongs to the enemy.
    /// </summary>
    public static void SelectBattleArmy(BattleArmy battleArmy)
    {
        if (BattleFieldController.IsArmyMoving || battleArmy.Status != BattleArmyStatus.Active) return;

        if (battleArmy.Corps.Side == BattleLogic.Current.PlayerSide)
        {
            switch (BattleLogic.Current.Stage)
            {
                case BattleStage.Deployment:
                    // During deployment only the deployment menu is shown; tile buttons are not
                    // cleared here.
                    _battleCommandController.ShowForDeployment(battleArmy);
                    break;
                case BattleStage.AttackTurn:
                case BattleStage.DefenceTurn:
                    BattleFieldController.ClearSelectTileButtons();
                    _battleCommandController.HideAllCommands();
                    // A Debuff delay strategy with Stop set blocks the command menu; the army is
                    // still selected.
                    var delayDamage = battleArmy.GetDelayStrategy(BattleDelayStrategyType.Debuff);
                    if (delayDamage != null && delayDamage.Stop)
                    {
                        ShowArmyMessage(battleArmy, string.Format("{0}无法行动", GameUI.Danger(battleArmy.General.Data.Name)), null, 0f);
                    }
                    else _battleCommandController.ShowForGeneral(battleArmy);
                    break;
            }
        }
        else
        {
            // Enemy armies get an "acting" notice and hide any player menu.
            _battleMessageController.ShowGeneralMessage(battleArmy, string.Format("{0}行动中", GameUI.Warning(battleArmy.General.Data.Name)));
            _battleCommandController.HideAllCommands();
        }

        BattleLogic.SelectBattleArmy(battleArmy);
    }

    #region move
    /// <summary>
    /// All four helpers go through ShowArmy, so each also selects the army and may open its menu.
    /// Only ShowCurrentArmy skips forced centering.
    /// </summary>
    public static void MoveToMyLeader()
    {
        ShowArmy(BattleLogic.Current.PlayerCorps.Leader, true);
    }

    public static void MoveToAILeader()
    {
        ShowArmy(BattleLogic.Current.AICorps.Leader, true);
    }

    public static void MoveToCurrentArmy()
    {
        BattleArmy army = BattleLogic.GetSelectedBattleArmy();
        ShowArmy(army, true);
    }

    public static void ShowCurrentArmy()
    {
        BattleArmy army = BattleLogic.GetSelectedBattleArmy();
        ShowArmy(army, false);
    }

    /// <summary>
    /// Selection runs before centering. An inactive army is not selected but is still centered on.
    /// </summary>
    public static void ShowArmy(BattleArmy army, bool forceCenter, System.Action callback = null)
    {
        SelectBattleArmy(army);
        BattleFieldController.CenterView(army.Location, forceCenter, callback);
    }
    #endregion

    /// <summary>
    /// Checks the action-point cost first. Targets are enemies within cast range that pass
    /// CheckStrategyUsable. Every other point in range gets a tile button, which is placed even
    /// when no target exists.
    /// </summary>
    public static void ShowStrategyRangeSelection()
    {
        BattleArmy currentArmy = BattleLogic.GetSelectedBattleArmy();
        BattleStrategy strategy = BattleStrategyLogic.CurrentStrategy;
        int cost = CoreMethod.Battle_GetStrategyCost(currentArmy, strategy);
        if (currentArmy.ActionPoint < cost)
        {
            ShowOnlyMessage(GameUI.Warning("行动力不足以释放该计策!"));
            return;
        }
        // The LINQ query is lazy, so Except, Count() and the foreach each run it again, calling
        // CheckStrategyUsable each time.
        var enableEnemies = BattleFieldLogic.GetDistanceEnemyArmies(currentArmy, CoreMethod.Battle_GetStrategyCastRange(currentArmy)).Where(e => BattleStrategyLogic.CheckStrategyUsable(currentArmy, e, strategy));
        var enablePoints = enableEnemies.Select(e => e.Location);

        var points = BattleFieldLogic.GetRangePoints(currentArmy.Location, CoreMethod.Battle_GetStrategyCastRange(currentArmy));
        BattleFieldController.PlaceSelectTileButtons(points.Except(enablePoints).ToArray());

        if (enableEnemies.Count() == 0)
        {
            ShowOnlyMessage(GameUI.Warning("不存在可以使用该计策的目标!"));
            return;
        }
        // Marked flags the valid targets so a later click can recognise them.
        foreach (var e in enableEnemies) e.Marked = true;
        ShowOnlyMessage(string.Format("请选择释放{0}的目标?", GameUI.Warning(strategy.GetDescription())));
    }

    public static bool ShowPath()
    {
        BattleArmy currentArmy = BattleLogic.GetSelectedBattleArmy();
        return BattleFieldController.ShowPathForCurrentArmy(currentArmy);
    }

    public static void StartMove(PathSpot destination = null, System.Action callback = null)
    {
        BattleFieldController.StartMoveArmy(destination, callback);
    }

    #region message
    /// <summary>
    /// With hideCommand the menus are hidden before the message appears, so the player can't act
    /// while it plays.
    /// </summary>
    public static void ShowArmyMessage(BattleArmy army, string message = "", System.Action callback = null, float delay = 0f, bool hideCommand = false)
    {
        if (hideCommand) _battleCommandController.HideAllCommands();
        _battleMessageController.ShowGeneralMessage(army, message, callback, delay);
    }
    public static void ShowOnlyMessage(string message = "", System.Action callback = null, float delay = 0f)
    {
        _battleMessageController.ShowOnlyMessage(message, callback, delay);
    }
    #endregion

    public static void ShowFleeCitySelect(BattleArmy army, Action<City> callback)
    {
        _battleFleeCitySelectController.Show(army, callback);
    }
    public static void HideFleeCitySelect()
    {
        _battleFleeCitySelectController.Hide();
    }

    /// <summary>
    /// Looks up the BattleStrategyController on every call instead of caching it.
    /// </summary>
    public static void ToggleBattleStrategy(bool show)
    {
        if (show)
        {
            _battleStrategy.GetComponent<BattleStrategyController>().Show();
        }
        else
        {
            _battleStrategy.GetComponent<BattleStrategyController>().Hide();
        }
    }

    #region equipment
    /// <summary>
    /// The callback is assigned before Show so the panel already has it when the player picks.
    /// Equipment comes from the battle shop of the battle's target city, for all types.
    /// </summary>
    public static void ShowEquipmentSelect(General general, Action<short> selectEquipment)
    {
        _equipmentSelectController.SelectEquipment = selectEquipment;
        _equipmentSelectController.Show(EquipmentGainMethod.BattleShop, EquipmentType.All, BattleLogic.Current.TargetCity, general);
    }
    public static void HideEquipmentSelect()
    {
        _equipmentSelectController.Hide();
    }
    #endregion

    /// <summary>
    /// CanAfford deducts cost from the corps' gold only when useCost is true and gold already
    /// covers it, so gold never goes negative through this path.
    /// </summary>
    public static void ShowSkillSelect(BattleArmy army, SkillSelect.SkillLevel level, int cost, Action<Skill> selectSkill)
    {
        Func<bool, bool> CanAfford = delegate(bool useCost)
        {
            if (useCost && army.Corps.Gold >= cost)
            {
                army.Corps.Gold = army.Corps.Gold - cost;
            }
            return army.Corps.Gold >= cost;
        };
        _skillSelectCtrl.Show(level, cost, CanAfford, selectSkill);
    }

    public static void ShowCommandConfirm(BattleArmy targetArmy = null)
    {
        BattleArmy currentArmy = BattleLogic.GetSelectedBattleArmy();
        _battleCommandController.ShowConfirm(currentArmy, targetArmy);
    }
    public static void ShowCommandBack(string message)
    {
        _battleCommandController.ShowBackOnly(message);
    }
    public static void HideAllCommands()
    {
        _battleCommandController.HideAllCommands();
    }

    public static void ShowResult()
    {
        _battleResultController.Show();
    }

    #region select generals
    /// <summary>
    /// Single mode with maxSelect 10, the same settings as the succession picker.
    /// </summary>
    public static void ShowGeneralSelect(General[] generals, Action<General[]> selectGenerals)
    {
        _generalSelectController.ShowForSelect(generals, selectGenerals, GeneralSelectMode.Single, maxSelect: 10);
    }
    /// <summary>
    /// The player's kingdom is SourceKingdom when attacking and TargetKingdom when defending. An
    /// empty pick leaves the kingdom's king unchanged, but the corps flees either way.
    /// </summary>
    private static void alterKingAfterKingFailForPlayer(General[] king)
    {
        if (king.Length > 0)
        {
            var kingdom = BattleLogic.Current.PlayerSide == BattleSide.Attack ? BattleLogic.Current.SourceKingdom : BattleLogic.Current.TargetKingdom;
            KingdomLogic.AlterKing(kingdom, king[0]);
        }
        BattleLogic.Current.PlayerCorps.Flee();
    }
    #endregion

    #region mission
    /// <summary>
    /// Without a task or task army it just calls back. Distances are measured from the two leaders'
    /// current locations.
    /// </summary>
    public static void StartTask(Action callback)
    {
        BattleFieldController.ClearSelectTileButtons();

        var battle = BattleLogic.Current;
        var battleField = battle.BattleField;
        var task = battle.BattleTask;
        var army = battle.TaskArmy;
        if (task == null || army == null)
        {
            callback();
            return;
        }

        var attackLocation = battle.PlayerCorps.Leader.Location;
        var castleLocation = battle.AICorps.Leader.Location;

        switch (task.Type)
        {
            case TaskType.RescueGeneral:
                // Rescue spawn points lie at least 27 from the player leader and at least 15 from
                // the AI leader.
                var points = BattleFieldLogic.GetAllPoints().Where(p => (Point.Distance(p, attackLocation) >= 27 && Point.Distance(p, castleLocation) >= 15));
                army.Location = points.RandomItem();
                army.SetActive();
                BattleFieldController.PlaceArmy(army);
                // The player leader can't flee while the rescue runs; ProcessTaskEachTurn restores
                // this on failure or success.
                battle.PlayerCorps.Leader.CanFlee = false;
                // The message chain is leader comment (2 s), center on the task army, distress
                // call (2 s, menus hidden), select the task army, then callback.
                ShowArmyMessage(battle.PlayerCorps.Leader, task.StartComment, delegate
                {
                    CenterBattleField(army.Location, true, delegate
                    {
                        ShowArmyMessage(army, "敌军好像发现我了，形势非常危急，哪位英雄前来救我!", delegate
                        {
                            ShowArmy(army, true);
                            callback();
                        },2f, true);
                    });
                },2f,hideCommand:false);
                break;
            case TaskType.SearchGeneral:
                // The searched general gets only a forest or mountain location; it is not
                // activated or placed, so it stays off the field until SearchForTask finds it.
                var forestOrMountain = BattleFieldLogic.GetAllPoints().Where(p => battleField.GetTerrainByPoint(p) == TerrainType.Forest ||
                    battleField.GetTerrainByPoint(p) == TerrainType.Mounain);
                army.Location = forestOrMountain.RandomItem();
                ShowArmyMessage(battle.PlayerCorps.Leader, task.StartComment, callback, delay: 2f,hideCommand:true);
                break;
            case TaskType.FightGeneral:
                // Uses the same spawn distance rules as the rescue, but the task army is not
                // announced and the leader can still flee.
                var points2 = BattleFieldLogic.GetAllPoints().Where(p => (Point.Distance(p, attackLocation) >= 27 && Point.Distance(p, castleLocation) >= 15));
                army.Location = points2.RandomItem();
                army.SetActive();
                BattleFieldController.PlaceArmy(army);
                CenterBattleField(army.Location, true, delegate
                {
                    ShowArmyMessage(battle.PlayerCorps.Leader, task.StartComment, delegate
                    {                      
                        callback();
                    },2f,true);
                });

                break;
            default: 
                callback();
                break;
        }
    }
    /// <summary>
    /// Acts only during AttackTurn and only for rescue tasks still running; every other case goes
    /// straight to callback.
    /// </summary>
    public static void ProcessTaskEachTurn(Action callback)
    {
        var battle = BattleLogic.Current;
        var battleField = battle.BattleField;
        var task = battle.BattleTask;
        var army = battle.TaskArmy;
        if (task == null || army == null || task.Status != TaskStatus.Running)
        {
            callback();
            return;
        }

        var attackLocation = battle.PlayerCorps.Leader.Location;
        var castleLocation = battle.AICorps.Leader.Location;

        if (battle.Stage == BattleStage.AttackTurn)
        {
            switch (task.Type)
            {
                case TaskType.RescueGeneral:
                    // A task army that is no longer active means the rescue failed.
                    if (army.Status != BattleArmyStatus.Active)
                    {
                        ShowArmyMessage(battle.PlayerCorps.Leader, task.FailComment, delegate
                        {
                            task.Status = TaskStatus.Fail;
                            battle.PlayerCorps.Leader.CanFlee = true;
                            callback();
                        },2f,true);
                    }
                    else
                    {
                        // Success is declared when the AI corps has exactly one active army left
                        // while the rescued army is still active.
                        if (battle.AICorps.ActiveArmies.Length == 1)
                        {
                            ShowEventResult(BattleEvent.Win, GameUI.FormatTextToRich(task.Name), delegate
                            {
                                ShowArmyMessage(army, task.SuccessComment, delegate
                                {
                                    task.CompleteTask(battle.PlayerCorps.Leader.General.Data, army.General.Data);
                                    army.CanFlee = true;
                                    battle.PlayerCorps.Leader.CanFlee = true;
                                    callback();
                                },2f,true);
                            });
                        }
                        else callback();
                    }
                    break;
                default: 
                    callback();
                    break;
            }
        }
        else callback();
    }

    /// <summary>
    /// Only a FightGeneral task whose army was the AI side of this fight and ended dead, fled or
    /// captured is handled. Every other path reaches callback exactly once.
    /// </summary>
    public static void ProcessTaskAfterFight(Fight fight, Action callback)
    {
        var battle = BattleLogic.Current;
        var battleField = battle.BattleField;
        var task = battle.BattleTask;
        var army = battle.TaskArmy;
        if (task == null || army == null)
        {
            callback();
            return;
        }

        switch (task.Type)
        {
            case TaskType.FightGeneral:
                if (fight.AIArmy.BattleArmy == army)
                {
                    if (army.Status == BattleArmyStatus.Dead || army.Status == BattleArmyStatus.Flee || army.Status == BattleArmyStatus.Captured)
                    {
                        var dead = army.Status == BattleArmyStatus.Dead;
                        // The task army is hidden whatever the outcome.
                        army.Hide();

                        // The skill reward needs a kill; a captured or fled task general only
                        // gives the plain callback.
                        if (task.Reward == TaskReward.GainSkill8 && dead)
                        {
                            ShowArmyMessage(army, battle.BattleTask.SuccessComment, delegate
                            {
                                // The skill picker is set to Advanced level at a cost of 1000
                                // charged to the player corps' gold. CompleteTask's result decides
                                // between the success line and the fail comment.
                                ShowSkillSelect(fight.PlayerArmy.BattleArmy, SkillSelect.SkillLevel.Advanced, 1000, (Skill skill) =>
                                {
                                    if (task.CompleteTask(fight.PlayerArmy.General.Data, skill))
                                    {
                                        ShowArmyMessage(fight.PlayerArmy.BattleArmy, string.Format("{0}在手，天下我有!", GameUI.Success(skill.Name)), callback, 1.5f,true);
                                    }
                                    else ShowArmyMessage(army, task.FailComment, callback, 1.5f, true);
                                });
                            },hideCommand:true);
                        }
                        else callback();
                        break;
                    }
                }
                callback();
                break;
            default:
                callback();
                break;
        }
    }

    /// <summary>
    /// At battle end a task still Running counts as failed and plays its fail comment.
    /// </summary>
    public static void EndTask(Action callback)
    {
        var battle = BattleLogic.Current;
        var task = battle.BattleTask;
        var taskArmy = battle.TaskArmy;
        if (task == null || taskArmy == null)
        {
            callback();
            return;
        }
        switch (task.Type)
        {
            case TaskType.RescueGeneral:
            case TaskType.SearchGeneral:
            case TaskType.FightGeneral:
                if (task.Status == TaskStatus.Running)
                {
                    ShowArmyMessage(taskArmy, task.FailComment, callback, 2f, true);
                }
                else callback();
                break;
            default: callback(); break;
        }
    }

    /// <summary>
    /// It reports false without a message when there is no running task.
    /// </summary>
    public static void SearchForTask(BattleArmy searcher, Action<bool> callback)
    {
        var battle = BattleLogic.Current;
        var task = battle.BattleTask;
        var taskArmy = battle.TaskArmy;
        if (task == null || taskArmy == null || task.Status != TaskStatus.Running)
        {
            callback(false);
            return;
        }
        var loc = searcher.Location;
        string direction = string.Empty;
        // Builds a two-part direction hint from the task army relative to the searcher. Example:
        // task at (3,8), searcher at (5,2): 3<5 gives "西", 8<2 is false so "南". Equal coordinates
        // fall to the second option.
        direction += taskArmy.Location.X < loc.X ? "西" : "东";
        direction += taskArmy.Location.Y < loc.Y ? "北" : "南";
        string area = GameUI.Success(direction);
        string sex = GameUI.Warning(taskArmy.General.Data.Sex.GetDescription());
        string message = string.Format("这位{0}豪杰好像还在{1}山林中 我们要继续寻找!", sex, area);

        // Found only on the exact same tile; a hit calls back true without a message.
        var isFound = searcher.Location == taskArmy.Location;

        if (isFound) callback(true);
        else ShowArmyMessage(searcher, message, delegate
        {
            callback(false);
        }, 2f, true);
    }

    #endregion

    #region battle strategy

    /// <summary>
    /// Shared between ShowStrategyEffect and _finalizeStrategyEffect. A new cast before the effect
    /// callback fires overwrites them.
    /// </summary>
    static BattleStrategyDamage[] _strategyDamages;
    static bool _strategySuccess;
    static BattleStrategy _currentStrategy;
    static BattleArmy _currentStrategyArmy;
    private static Action _currentStrategyCallback;
    /// <summary>
    /// On success the damage is calculated and applied immediately, and an effect is spawned on
    /// each receiver. Only the main target's effect carries the finalize callback, so the summary
    /// appears once. On failure the cost is spent here and a defence effect on the target carries
    /// the callback.
    /// </summary>
    public static void ShowStrategyEffect(BattleArmy caster, BattleStrategy strategy, Action callback)
    {
        _currentStrategyArmy = caster;
        _currentStrategy = strategy;
        _currentStrategyCallback = callback;

        _strategySuccess = BattleStrategyLogic.CheckStrategySuccess(caster, caster.TargetArmy, strategy);
        if (_strategySuccess)
        {
            _strategyDamages = BattleStrategyLogic.CalculateStrategyDamage(_currentStrategyArmy, _currentStrategyArmy.TargetArmy, strategy);
            BattleStrategyLogic.FinalizeStrategy(_currentStrategyArmy, _strategyDamages, _currentStrategy);

            foreach (var d in _strategyDamages)
            {
                var position = BattleFieldLogic.GetBattleFieldPosition(d.Receiver.Location);
                var effect = GameUI.GetBattleStrategyEffect(strategy, BattleField, position);
                if (d.IsMainTarget) effect.GetComponent<EffectController>().CallBack = _finalizeStrategyEffect;
            }
        }
        else
        {
            caster.SpendActionPoint(CoreMethod.Battle_GetStrategyCost(caster, _currentStrategy));
            var tarPosition = BattleFieldLogic.GetBattleFieldPosition(_currentStrategyArmy.TargetArmy.Location);
            var effect = AlleriaUnity.Instantiate<GameObject>("Battle/Strategy/EffectDefence", BattleField, tarPosition);
            effect.GetComponent<EffectController>().CallBack = _finalizeStrategyEffect;
        }

        // Centers on the midpoint between caster and target.
        CenterBattleField(Point.Center(caster.Location, caster.TargetArmy.Location));
    }
    /// <summary>
    /// Needs at least one damage entry marked IsMainTarget, since First() throws otherwise.
    /// </summary>
    static void _finalizeStrategyEffect()
    {
        if (_strategySuccess)
        {
            var mainTarget = _strategyDamages.Where(s => s.IsMainTarget).First();
            var receiver = mainTarget.Receiver;
            string message = GameUI.Warning(receiver.General.Data.Name);
            // The count includes the main target: three entries read as the main target's name
            // plus "3" generals.
            if (_strategyDamages.Length > 1)
            {
                message += string.Format("等{0}名武将", _strategyDamages.Length);
            }

            var armyReduce = _strategyDamages.Sum(d => d.ArmyReduce);
            // Soldiers lost and remaining are summed over all receivers, but the stamina and food
            // remainders come from the main target alone.
            var armyRemain = _strategyDamages.Sum(d => d.Receiver.General.Army);
            if (armyReduce > 0) message += string.Format("士兵阵亡{0}名,还剩{1}名.", GameUI.Danger(armyReduce), GameUI.Warning(armyRemain));
            var staminaReduce = _strategyDamages.Sum(d => d.StaminaReduce);
            if (staminaReduce > 0) message += string.Format("体力减少{0},还剩{1}.", GameUI.Danger(staminaReduce), GameUI.Warning(receiver.General.CurrentStamina));
            var foodReduce = _strategyDamages.Sum(d => d.FoodReduce);
            if (foodReduce > 0) message += string.Format("粮草损失{0},还剩{1}.", GameUI.Danger(foodReduce), GameUI.Warning(receiver.Corps.Food));
            // Betrayal wins over confusion when both appear among the entries.
            if (_strategyDamages.Count(d => d.Betray) > 0)
            {
                message += "加入对方阵营.";
            }
            else if (_strategyDamages.Count(d => d.StopTurn > 0) > 0)
            {
                message += "陷入混乱,无法行动.";
            }

            if (mainTarget.SelfArmyReduce > 0)
            {
                // For Ambush, SelfArmyReduce is reported as soldiers left in ambush; for other
                // strategies, as the caster's losses.
                if (_currentStrategy == BattleStrategy.Ambush)
                {
                    message += string.Format("在此地埋伏下{0}名士兵", GameUI.Success(mainTarget.SelfArmyReduce));
                }
                else message += string.Format("我方消耗兵力{0}名", GameUI.Danger(mainTarget.SelfArmyReduce));
            }
            // A Forge skill buff on the main target replaces the whole summary with the retreat
            // notice.
            if (mainTarget.Receiver.General.HasBuff(BuffSource.Skill, (int)SkillType.Forge))
            {
                message = "敌军受到伪报影响,全军撤退!";
            }

            ShowOnlyMessage(string.Format("{0}成功,{1}", GameUI.Success(_currentStrategy.GetDescription()), message), _currentStrategyCallback, 1.5f);
        }
        else
        {
            var message = string.Format("{0}被{1}识破了,计策失败.", GameUI.Danger(_currentStrategy.GetDescription()), GameUI.Warning(_currentStrategyArmy.TargetArmy.General.Data.Name));
            ShowOnlyMessage(message, _currentStrategyCallback, 1f);
        }
    }
    #endregion

    /// <summary>
    /// State for a delayed strategy, kept until the camera finishes centering.
    /// </summary>
    static BattleDelayStrategy _delayStrategyDamage;
    static Action _delayStrategyCallback;
    /// <summary>
    /// Also writes _currentStrategyArmy, the field the immediate strategy flow uses. The delay is
    /// calculated before centering and applied in _finalizeDelayStrategy afterwards.
    /// </summary>
    public static void ShowStrategyDelayEffect(BattleArmy target, BattleDelayStrategy delayDamage, Action delayCallBack = null)
    {
        _currentStrategyArmy = target;
        BattleStrategyLogic.CalculateDelayStrategy(delayDamage, _currentStrategyArmy);
        _delayStrategyDamage = delayDamage;
        _delayStrategyCallback = delayCallBack;
        CenterBattleField(delayDamage.Location, false, _finalizeDelayStrategy);
    }
    /// <summary>
    /// When either stored value is null nothing is applied or shown, and the stored callback is not
    /// invoked.
    /// </summary>
    private static void _finalizeDelayStrategy()
    {
        if (_delayStrategyDamage != null && _currentStrategyArmy != null)
        {
            BattleStrategyLogic.FinalizeDelayStrategy(_currentStrategyArmy, _delayStrategyDamage);

            string message = GameUI.Warning(_currentStrategyArmy.General.Data.Name);
            message += string.Format("中了{0},", GameUI.Danger(_delayStrategyDamage.Strategy.GetDescription()));
            // Losses are listed only when positive, and the stunned notice follows when Stop is
            // set.
            if (_delayStrategyDamage.Damage > 0) message += string.Format("士兵阵亡{0}名.", GameUI.Danger(_delayStrategyDamage.Damage));
            if (_delayStrategyDamage.Stop) message += "陷入混乱,无法行动.";
            ShowOnlyMessage(message, _delayStrategyCallback, 1.5f);
        }
    }
}
