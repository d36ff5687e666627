/*
 * The end of a battle: who won, and what became of every general of both corps. OK settles the
 * battle on the map (BattleLogic.FinalizeBattle) and goes back to Main, which picks the game up
 * from the BattleToMain status.
 */
using System.Linq;
using System.Text;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class BattleResultController : MonoBehaviour
{
    private void Awake()
    {
        transform.Find("btnOK").GetComponent<Button>().onClick.AddListener(_close);
    }

    public void Show()
    {
        var battle = BattleLogic.Current;
        var title = battle.WinSide == battle.PlayerSide ? GameUI.Success("战役胜利!") : GameUI.Danger("战役失败!");
        var text = new StringBuilder();
        foreach (var army in battle.PlayerCorps.AllArmies.Concat(battle.AICorps.AllArmies).Where(a => a.Status != BattleArmyStatus.Hidden))
        {
            text.AppendFormat("{0}{1} 兵{2} {3}\n", army.Corps == battle.PlayerCorps ? "我军" : "敌军",
                army.General.Data.Name, army.General.Army, _statusName(army.Status));
        }
        transform.Find("txtTitle").GetComponent<Text>().text = GameUI.FormatTextToRich(title);
        transform.Find("txtResult").GetComponent<Text>().text = GameUI.FormatTextToRich(text.ToString());
        Debug.Log(title);
        gameObject.SetActive(true);
    }

    private static string _statusName(BattleArmyStatus status)
    {
        switch (status)
        {
            case BattleArmyStatus.Flee: return "撤退";
            case BattleArmyStatus.Captured: return GameUI.Danger("被俘虏");
            case BattleArmyStatus.Dead: return GameUI.Danger("阵亡");
            case BattleArmyStatus.Dismiss: return "下野";
            default: return GameUI.Success("健在");
        }
    }

    private void _close()
    {
        gameObject.SetActive(false);
        var battle = BattleLogic.Current;
        battle.Stage = BattleStage.End;
        BattleLogic.FinalizeBattle(battle);
        GameData.GetGamePlay().Status = GamePlayStatus.BattleToMain;
        GameUI.FadeOut("Main");
    }
}
