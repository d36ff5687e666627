/*
 * Drives the Battle scene: BattleInstance is a static class that finds the screen, so this is the
 * scene's driver (scene table: Battle → BattleController on the root "Canvas"). The root's copy
 * hands the driver on to Canvas/BattleRoot/Battle, where BattleInstance.InitInstance finds it by
 * GameObject.Find("BattleRoot/Battle") and GetComponent<BattleController>.
 * Start plays the battle music, shows the armies and the announcement, then the player deploys
 * (or a resumed battle goes on). StartBattle, called when deployment is finished, runs the battle
 * task's start and the first attack turn. Each turn starts when the stage flips
 * (BattleLogic.EndTurn, from the player's Wait or the AI's last action): the side's turn start is
 * applied and ambushes laid against the side spring, then the AI plays its armies one by one through ToNextAIArmy, or the player gives orders.
 * Once a side has won, the task is closed and the result shown. A fight comes back through
 * SceneCallback.
 */
using System.Linq;
using Game;
using Game.AI;
using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class BattleController : MonoBehaviour
{
    /// <summary>
    /// Pause between two AI actions, so the player can follow them.
    /// </summary>
    private const float AI_STEP_TIME = 0.3f;

    /// <summary>
    /// The stage of the last turn started; a different stage means a side has ended its turn.
    /// </summary>
    private BattleStage _stage;

    private bool _ended;

    private void Awake()
    {
        if (name != "Battle")
        {
            // The scene's root: the battle screen and its driver live at BattleRoot/Battle.
            transform.Find("BattleRoot/Battle").GetComponent<BattleController>();
            Destroy(this);
            return;
        }
        BattleInstance.InitInstance();
    }

    private void Start()
    {
        if (BattleInstance.BattleController != this) return;
        var battle = BattleLogic.Current;
        // The battle's music, paused by BattleInstance.PlayMusic while a fight is on.
        var music = GetComponent<AudioSource>();
        music.clip = GameUI.GetMusicByScenario(GameData.GetGamePlay().ScenarioId, "Battle");
        music.Play();
        BattleInstance.BattleField.GetComponent<Image>().sprite = GameUI.GetBattleFieldImage(battle.TargetCity);
        foreach (var army in battle.AllArmies) BattleInstance.BattleFieldController.PlaceArmy(army);
        _stage = battle.Stage;
        var announce = transform.Find("BattleAnnounce");
        announce.Find("txtAnnounce").GetComponent<Text>().text = string.Format("{0}进攻{1}",
            GameUI.Warning(battle.AttackCorps.Leader.General.Data.Name), GameUI.Danger(battle.TargetCity.Name));
        BattleInstance.ShowAnnounce();
        this.Invoke(() =>
        {
            announce.gameObject.SetActive(false);
            if (battle.Stage == BattleStage.Deployment || BattleLogic.GetCurrentSide() == battle.PlayerSide)
            {
                BattleInstance.MoveToMyLeader();
            }
            else _startTurn();
        }, 1f);
    }

    private void Update()
    {
        if (BattleInstance.BattleController != this || _ended) return;
        var battle = BattleLogic.Current;
        if (battle.WinSide != BattleSide.None)
        {
            _endBattle();
        }
        else if (battle.Stage != _stage && _stage != BattleStage.Deployment && _stage != BattleStage.Starting)
        {
            _stage = battle.Stage;
            _startTurn();
        }
    }

    /// <summary>
    /// Deployment is over: the battle task starts, then the attacker's first turn.
    /// </summary>
    public void StartBattle()
    {
        var battle = BattleLogic.Current;
        BattleInstance.HideAllCommands();
        battle.Stage = BattleStage.Starting;
        _stage = battle.Stage;
        BattleInstance.StartTask(() =>
        {
            battle.Stage = BattleStage.AttackTurn;
            _stage = battle.Stage;
            _startTurn();
        });
    }

    private void _startTurn()
    {
        var battle = BattleLogic.Current;
        var side = BattleLogic.GetCurrentSide();
        BattleLogic.StartTurn(side);
        if (side == battle.AISide)
        {
            foreach (var army in BattleLogic.ReinforceFromCity()) BattleInstance.BattleFieldController.PlaceArmy(army);
        }
        BattleInstance.ProcessTaskEachTurn(() => _springAmbushes(side, () =>
        {
            if (side == battle.AISide)
            {
                BattleInstance.ShowOnlyMessage(GameUI.Warning("敌军行动中"));
                AIMethod.Battle_PrepareAICommand();
                ToNextAIArmy();
            }
            else BattleInstance.MoveToMyLeader();
        }));
    }

    /// <summary>
    /// Ambushes laid against the side's armies spring at the start of its turn, one after another.
    /// </summary>
    private void _springAmbushes(BattleSide side, System.Action next)
    {
        var army = BattleLogic.Current.GetCorpsBySide(side).ActiveArmies.FirstOrDefault(a => a.GetDelayStrategy(BattleDelayStrategyType.Trigger) != null);
        if (army == null) next();
        else BattleInstance.ShowStrategyDelayEffect(army, army.GetDelayStrategy(BattleDelayStrategyType.Trigger), () => _springAmbushes(side, next));
    }

    /// <summary>
    /// Carries out the AI's next action; each action comes back here when it is done. Without one
    /// the AI has ended its turn, and Update starts the next.
    /// </summary>
    public void ToNextAIArmy()
    {
        if (_ended || BattleLogic.Current.WinSide != BattleSide.None) return;
        var battle = BattleLogic.Current;
        var army = AIMethod.Battle_PerformAICommand();
        if (army == null) return;
        switch (army.AIStatus)
        {
            case BattleAIStatus.Attack:
                BattleInstance.ShowArmy(army, true, () =>
                {
                    var message = string.Format("<color=lime>{0}</color>向<color=orange>{1}</color>发起了进攻",
                        army.General.Data.Name, army.TargetArmy.General.Data.Name);
                    BattleInstance.ShowEventResult(BattleEvent.ArmyAttack, message, () => BattleInstance.StartFight(army, army.TargetArmy));
                });
                break;
            case BattleAIStatus.Strategy:
                BattleInstance.ShowStrategyEffect(army, army.AIStrategy, _nextAIArmyLater);
                break;
            case BattleAIStatus.March:
            case BattleAIStatus.Charge:
                BattleInstance.StartMove(army.Destination, _nextAIArmyLater);
                break;
            case BattleAIStatus.Flee:
                var city = army.Corps.Side == BattleSide.Attack ? battle.SourceCity : CoreMethod.Battle_GetBestRetreatCity(battle.TargetCity);
                var fleeMessage = string.Format("<color=red>{0}</color>撤退了", army.IsLeader ? "敌军全军" : army.General.Data.Name);
                BattleInstance.ShowEventResult(BattleEvent.ArmyFlee, fleeMessage, () =>
                {
                    if (army.IsLeader) army.Corps.Flee(city);
                    else army.Flee(city);
                    _nextAIArmyLater();
                });
                break;
            default:
                _nextAIArmyLater();
                break;
        }
    }

    private void _nextAIArmyLater()
    {
        this.Invoke(ToNextAIArmy, AI_STEP_TIME);
    }

    /// <summary>
    /// A fight (scene "Fight") has ended: the battle goes on from its outcome.
    /// </summary>
    public void SceneCallback(string sceneName)
    {
        if (sceneName == "Fight") BattleInstance.EndFight(FightLogic.Current);
    }

    private void _endBattle()
    {
        _ended = true;
        BattleInstance.HideAllCommands();
        BattleInstance.BattleFieldController.ClearSelectTileButtons();
        BattleInstance.EndTask(BattleInstance.ShowResult);
    }
}
