/*
 * Swaps the map background by season and shows the end-of-game messages. Victory fades to the end
 * scene after its message; defeat returns to the title scene. Also hides two header buttons while
 * the screen is locked and reacts to returning from a duel.
 */
using Game;
using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public partial class Main : MonoBehaviour
{
    private void _toggleSeasonMap()
    {
        // The background sprite path ends with the season's numeric enum value.
        _palBack.GetComponent<Image>().sprite =
            AlleriaUnity.Load<Sprite>("Main/WorldMap" + (int) GamePlayLogic.GetSeason(_gamePlay), true);
    }

    /// <summary>
    /// The victory message reports the date, the winner's domination rate and the total play time;
    /// closing it fades to the end scene.
    /// </summary>
    private void _win(Kingdom winner)
    {
        var msg =
            new GameEvent(GameEventType.Win, "全国统一")
            {
                Description =
                    string.Format("{0}于{1}年{2}月,扫荡群雄,统一华夏|当前统治度{3},总游戏时间 {4} !",
                                  GameUI.Success(winner.Name), _gamePlay.Year, _gamePlay.Month,
                                  GameUI.Warning(CoreMethod.Kingdom_GetDominationRate(winner)),
                                  GameUI.FormatTime(_gamePlay.PlayTime))
            };

        _result.ShowEventMessage(msg, _ending);
    }

    private void _lose()
    {
        var msg = new GameEvent(GameEventType.Lose, "势力灭亡")
                  {
                      Description =
                          string.Format("{0}于{1}年{2}月被其他势力灭亡,退出历史舞台!",
                                        GameUI.Danger(_gamePlay.PlayerKingdom.Name),
                                        _gamePlay.Year, _gamePlay.Month)
                  };
        _result.ShowEventMessage(msg, ShowTitleScene);
    }

    private void _ending()
    {
        GameUI.FadeOut("End");
    }

    public void LockScreen(bool isLock)
    {
        // Only the settings and all-generals buttons are hidden; the city and task buttons stay.
        transform.Find("Setting").gameObject.SetActive(!isLock);
        transform.Find("AllGenerals").gameObject.SetActive(!isLock);
    }

    public void SceneCallback(string sceneName)
    {
        // After a duel, the winner's general data is passed to the domination panel's adventure
        // view.
        if (sceneName == "Duel")
        {
            _domination.ShowAdventure(Duel.Current.Winner.General.Data);
        }
    }
}
