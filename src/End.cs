/*
 * Driver of the end scene, reached when one kingdom is left (Main fades to "End"). It types the
 * result of the finished game: the winner, its ruler, the date, its domination rate and the play
 * time, and the button "Title" leads back to the title scene.
 */
using Game;
using Game.Core;
using UnityEngine;
using UnityEngine.UI;
using Game.Data;

public class End : MonoBehaviour
{
    void Awake()
    {
        transform.Find("Title").GetComponent<Button>().onClick.AddListener(() => GameUI.FadeOut("Title"));
    }

    void Start()
    {
        var play = GameData.GetGamePlay();
        var kingdoms = GameData.GetAllActiveKingdoms();
        var winner = kingdoms.Length > 0 ? kingdoms[0] : play.PlayerKingdom;
        transform.Find("txtTitle").GetComponent<Text>().text = winner == play.PlayerKingdom ? "全国统一" : "游戏结束";
        var message = string.Format("{0}于{1}年{2}月,扫荡群雄,统一华夏|君主:{3} 统治度:{4}|总游戏时间 {5}",
            GameUI.Success(winner.Name), play.Year, play.Month, GameUI.Warning(winner.GetKing().Name),
            GameUI.Warning(CoreMethod.Kingdom_GetDominationRate(winner)), GameUI.FormatTime(play.PlayTime));
        transform.Find("txtMessage").GetComponent<MessageController>().ShowMessage(message, null);
        GameUI.FadeIn();
    }
}
