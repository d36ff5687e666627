/*
 * Drives the Duel scene, one general against another (Duel.Current), laid over the scene that
 * opened it (a fight, or Main for an adventure). The side whose turn it is acts: the player picks
 * a move with the buttons under Command, the AI's move comes from AIMethod.Duel_Command. Once the
 * duel has a winner, OK closes the scene and the opener goes on from Duel.Current.Winner
 * (AlleriaScene.BackScene → SceneCallback("Duel")).
 */
using System;
using Game.AI;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class DuelController : MonoBehaviour
{
    private const float AI_TIME = 0.8f;

    private Duel _duel;
    private float _aiTimer;

    private void Start()
    {
        _duel = Duel.Current;
        foreach (DuelCommand command in Enum.GetValues(typeof(DuelCommand)))
        {
            var c = command;
            transform.Find("Command/" + c).GetComponent<Button>().onClick.AddListener(() => _playerCommand(c));
        }
        transform.Find("btnOK").GetComponent<Button>().onClick.AddListener(AlleriaScene.BackScene);
        transform.Find("btnOK").gameObject.SetActive(false);
        _duel.Start();
        _show(string.Format("{0}与{1}的单挑开始了!", GameUI.Success(_duel.PlayerGeneral.General.Data.Name),
            GameUI.Danger(_duel.AIGeneral.General.Data.Name)));
    }

    /// <summary>
    /// The AI acts a moment after its turn comes, so the player can read the last move.
    /// </summary>
    private void Update()
    {
        if (_duel.Winner != null || _duel.CurrentActionSide != _duel.AIGeneral.Side) return;
        _aiTimer += Time.deltaTime;
        if (_aiTimer < AI_TIME) return;
        _aiTimer = 0;
        _show(_duel.PerformCommand(AIMethod.Duel_Command(_duel.AIGeneral, _duel.PlayerGeneral)));
    }

    /// <summary>
    /// The player's buttons answer only on the player's turn.
    /// </summary>
    private void _playerCommand(DuelCommand command)
    {
        if (_duel.Winner != null || _duel.CurrentActionSide != _duel.PlayerGeneral.Side) return;
        _show(_duel.PerformCommand(command));
    }

    private void _show(string message)
    {
        var playerTurn = _duel.Winner == null && _duel.CurrentActionSide == _duel.PlayerGeneral.Side;
        transform.Find("Command").gameObject.SetActive(playerTurn);
        transform.Find("txtPlayer").GetComponent<Text>().text = _generalStatus(_duel.PlayerGeneral);
        transform.Find("txtAI").GetComponent<Text>().text = _generalStatus(_duel.AIGeneral);
        if (_duel.Winner != null)
        {
            message += string.Format(" {0}获胜!", GameUI.Success(_duel.Winner.General.Data.Name));
            transform.Find("btnOK").gameObject.SetActive(true);
        }
        transform.Find("txtMessage").GetComponent<Text>().text = GameUI.FormatTextToRich(message);
        Debug.Log(message);
    }

    private static string _generalStatus(DuelGeneral general)
    {
        return string.Format("{0} 武{1} 体力{2}/{3}", general.General.Data.Name, general.General.Force,
            general.General.CurrentStamina, general.General.Stamina);
    }
}
