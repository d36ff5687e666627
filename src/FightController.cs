/*
 * Drives the Fight scene, the skirmish between two battle armies (FightLogic.Current), laid over
 * the hidden battle. The player first picks a formation (buttons under Format), then the fight
 * runs a turn every TURN_TIME seconds: the AI sets its units' commands, the player's units follow
 * the last command given (buttons under Command for the soldiers, Leader for the general, Strategy
 * for the skirmish strategies), and FightLogic plays the turn. A fight turned into a duel opens the
 * Duel scene and goes on when it returns. At the end the outcome is written back to the battle
 * armies and the battle takes over again (AlleriaScene.BackScene → BattleInstance.EndFight).
 */
using System;
using System.Linq;
using Game.AI;
using Game.Core;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;
using Game.Data;

public class FightController : MonoBehaviour
{
    private const float TURN_TIME = 0.5f;

    private Fight _fight;
    private bool _running;
    private float _turnTimer;

    private void Start()
    {
        _fight = FightLogic.Current;
        transform.Find("Field").GetComponent<Image>().sprite = GameUI.GetFightFieldImage(_fight.Field);
        foreach (FightFormat format in Enum.GetValues(typeof(FightFormat)))
        {
            var f = format;
            transform.Find("Format/" + f).GetComponent<Button>().onClick.AddListener(() => _start(f));
        }
        foreach (var command in new[] {FightCommand.Wait, FightCommand.Forward, FightCommand.Surround, FightCommand.Defence})
        {
            var c = command;
            transform.Find("Command/" + c).GetComponent<Button>().onClick.AddListener(() => _setSoldierCommand(c));
        }
        foreach (var command in new[] {FightCommand.Wait, FightCommand.Forward, FightCommand.Flee})
        {
            var c = command;
            transform.Find("Leader/" + c).GetComponent<Button>().onClick.AddListener(() => _fight.PlayerArmy.Leader.Command = c);
        }
        foreach (FightStrategy strategy in Enum.GetValues(typeof(FightStrategy)))
        {
            if (strategy == FightStrategy.None) continue;
            var s = strategy;
            transform.Find("Strategy/" + s).GetComponent<Button>().onClick.AddListener(() => _useStrategy(s));
        }
        _toggleCommands(false);
        transform.Find("Format").gameObject.SetActive(true);
        _showStatus();
    }

    private void Update()
    {
        if (!_running) return;
        _turnTimer += Time.deltaTime;
        if (_turnTimer < TURN_TIME) return;
        _turnTimer = 0;
        _nextTurn();
    }

    private void _start(FightFormat format)
    {
        transform.Find("Format").gameObject.SetActive(false);
        FightLogic.StartFight(_fight, format, AIMethod.Fight_AI_SelectFormat(_fight));
        AIMethod.Fight_AIPrepare();
        _toggleCommands(true);
        _showStatus();
        _running = true;
    }

    private void _nextTurn()
    {
        AIMethod.Fight_AICommand();
        FightLogic.NextTurn(_fight);
        _showStatus();
        if (_fight.Status == FightStatus.Duel)
        {
            _running = false;
            gameObject.SetActive(false);
            AlleriaScene.AddScene("Duel", gameObject);
        }
        else if (_fight.Status == FightStatus.End)
        {
            _running = false;
            FightLogic.EndFight(_fight);
            AlleriaScene.BackScene();
        }
    }

    /// <summary>
    /// A duel (scene "Duel") has ended: the fight goes on from its winner.
    /// </summary>
    public void SceneCallback(string sceneName)
    {
        if (sceneName != "Duel") return;
        FightLogic.EndDuel(_fight, Duel.Current);
        _showStatus();
        _running = _fight.Status != FightStatus.End;
        if (!_running)
        {
            FightLogic.EndFight(_fight);
            AlleriaScene.BackScene();
        }
    }

    private void _setSoldierCommand(FightCommand command)
    {
        foreach (var unit in _fight.PlayerArmy.Units.Where(u => u.Type != FightUnitType.General)) unit.Command = command;
    }

    private void _useStrategy(FightStrategy strategy)
    {
        if (_fight.PlayerArmy.StrategyPoint < CoreMethod.Fight_GetStrategyCost(strategy))
        {
            _showMessage(GameUI.Warning("计略点不足!"));
            return;
        }
        if (FightArmyLogic.UseStrategy(_fight.PlayerArmy, strategy))
        {
            _showMessage(string.Format("我军使用了{0}", GameUI.Success(strategy.GetDescription())));
        }
        else
        {
            _showMessage(string.Format("我军{0}失败!", GameUI.Danger(strategy.GetDescription())));
        }
    }

    private void _toggleCommands(bool show)
    {
        transform.Find("Command").gameObject.SetActive(show);
        transform.Find("Leader").gameObject.SetActive(show);
        transform.Find("Strategy").gameObject.SetActive(show);
    }

    private void _showMessage(string message)
    {
        transform.Find("txtMessage").GetComponent<Text>().text = GameUI.FormatTextToRich(message);
        Debug.Log(message);
    }

    private void _showStatus()
    {
        transform.Find("txtTurn").GetComponent<Text>().text = "回合 " + _fight.Turn;
        transform.Find("txtPlayer").GetComponent<Text>().text = _armyStatus(_fight.PlayerArmy);
        transform.Find("txtAI").GetComponent<Text>().text = _armyStatus(_fight.AIArmy);
    }

    private static string _armyStatus(FightArmy army)
    {
        return string.Format("{0} 武将{1} 士兵{2} 计略点{3}", army.General.Data.Name, army.Leader.Amount,
            FightArmyLogic.GetArmyAmount(army, false), army.StrategyPoint);
    }
}
