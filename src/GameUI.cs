/*
 * Static display helpers that any scene or script can call. InitGameUI sets the window size once
 * per process, and SetScreenResolution maps each ScreenMode to a size. Message text is coloured in
 * two stages: Format puts a marker character before every character, and FormatTextToRich turns
 * each marker plus the character after it into a Unity rich-text colour tag. The popup helpers
 * create a prefab under the object tagged "Root" and pass it data. The tween helpers slide, scale
 * or fade objects, and their completion handlers hide the object or load a scene. The resource
 * getters build resource paths from ids and enum byte values.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Game.Data;
using Game;
using Game.Logic;

/// <summary>
/// GameUI中提供游戏中所需的公共方法。
/// 这个类可以在任何Controller或MonoBehavior等环境下使用。
/// </summary>
public static class GameUI {

    #region 常量

    /// <summary>
    /// 游戏画面最小宽度
    /// </summary>
    public const int STANDARD_SCREEN_WIDTH = 800;
    /// <summary>
    /// 游戏画面最小高度
    /// </summary>
    public const int STANDARD_SCREEN_HEIGHT = 480;

    /// <summary>
    /// 在电脑上全屏时，稳定的比例
    /// </summary>
    public const float BEST_SCREEN_SCALE = 1.6f;
    /// <summary>
    /// 全屏
    /// </summary>
    public const float FULLSCREEN_SCALE = 2f;

    #endregion

    #region 功能函数

    /// <summary>
    /// Static, so once InitGameUI has cleared it the flag stays false for the whole process. Later
    /// calls then leave alone any resolution set afterwards through SetScreenResolution.
    /// </summary>
    static bool firstEntry = true;

    /// <summary>
    /// 游戏初始化入口，把分辨率设置成可用状态。
    /// 在Title场景中调用此方法后再切换到其它场景。
    /// </summary>
    public static void InitGameUI() {
        if (firstEntry) {
            //设置游戏画面大小
            if (Application.isMobilePlatform) {
                // Mobile and Normal both use the 1280x768 size in SetScreenResolution. Mobile asks
                // for fullscreen and Normal for a window.
                SetScreenResolution(ScreenMode.Mobile);
            } else {
                SetScreenResolution(ScreenMode.Normal);
            }
            firstEntry = false;
        }
    }

    /// <summary>
    /// 帮助函数，用来设置游戏分辨率。
    /// </summary>
    /// <param name="mode">分辨率模式</param>
    public static void SetScreenResolution(ScreenMode mode) {
        // Only Normal and Mobile use these values. Min uses the standard constants, FullScreen
        // uses Screen.currentResolution, and any other mode leaves the resolution unchanged.
        int width = 1280;
        int height = 768;
        switch (mode) {
            case ScreenMode.Normal:
                Screen.SetResolution(width, height, false);
                break;
            case ScreenMode.Min:
                Screen.SetResolution(STANDARD_SCREEN_WIDTH, STANDARD_SCREEN_HEIGHT, false);
                break;
            case ScreenMode.FullScreen:
                Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
                break;
            case ScreenMode.Mobile:
                Screen.SetResolution(width, height, true);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// 列出游戏中使用的各类颜色分类方式。
    /// </summary>
    #region 颜色方法
    public static string FormatStamina(int current, int max) {
        // Only a value below its maximum is tinted. For example, (40, 100) gives
        // "<color=red>40</color>/100", while (100, 100) gives "100/100".
        string result = current < max ? "<color=red>" + current + "</color>" : current.ToString();
        return result + "/" + max;
    }

    public static string FormatProperty(int prop) {
        String result = prop.ToString();
        // Bands: below 30 is brown, 30–59 red, 60–79 orange, 80–89 aqua and 90 or more lime. The
        // final else covers every remaining value, so the plain string set above is always
        // replaced.
        if (prop < 30) {
            result = "<color=brown>" + prop + "</color>";
        } else if (prop < 60) {
            result = "<color=red>" + prop + "</color>";
        } else if (prop < 80) {
            result = "<color=orange>" + prop + "</color>";
        } else if (prop < 90) {
            result = "<color=aqua>" + prop + "</color>";
        } else {
            result = "<color=lime>" + prop + "</color>";
        }
        return result;
    }

    /// <summary>
    /// The checks go from mild to severe, and each later match overrides the earlier one. So 85
    /// gets the success marker, 70 gets none and prints plain digits, 45 gets the warning marker
    /// and 25 ends on danger.
    /// </summary>
    public static string FormatPropertyForMessage(int prop) {
        string format = string.Empty;
        if (prop >= 80) {
            format = FORMAT_SUCCESS;
        }

        if (prop < 60) {
            format = FORMAT_WARNING;
        }

        if (prop < 30) {
            format = FORMAT_DANGER;
        }
        return Format(format, prop);
    }

    /// <summary>
    /// Marker characters read by FormatTextToRich: '*' is lime, '#' orange, '$' red and '|' a line
    /// break. The empty normal marker adds nothing.
    /// </summary>
    public const string FORMAT_NORMAL = "";
    public const string FORMAT_SUCCESS = "*";
    public const string FORMAT_DANGER = "$";
    public const string FORMAT_WARNING = "#";
    public const string FORMAT_CLEAR = "|";

    public static string Success(this System.Object content) {
        return Format(FORMAT_SUCCESS, content);
    }

    public static string Warning(this System.Object content) {
        return Format(FORMAT_WARNING, content);
    }

    public static string Danger(this System.Object content) {
        return Format(FORMAT_DANGER, content);
    }

    /// <summary>
    /// FormatTextToRich colours only the single character after a marker, so the marker is repeated
    /// before every character. For example, Format("#", 42) gives "#4#2", which renders as two
    /// orange digits. A null content throws when ToString is called on it.
    /// </summary>
    internal static string Format(string formatStr, System.Object content) {
        string result = string.Empty;
        char word;
        string str = content.ToString();
        for (int i = 0; i < str.Length; i++) {
            word = str[i];
            result += formatStr;
            result += word;
        }
        return result;
    }

    public static string FormatTime(int seconds) {
        // Hours are not wrapped at 24. For example, 3725 gives "01:02:05" and 360000 gives
        // "100:00:00".
        return String.Format("{0:00}:{1:00}:{2:00}",
            seconds / 3600,
            (seconds % 3600) / 60,
            seconds % 60);
    }

    /// <summary>
    /// Gives a rough visible length for rich text by skipping the characters from a '&lt;' onward
    /// until the next '&gt;'. The flag is updated before each character is tested.
    /// </summary>
    public static int CountText(string text) {
        int count = 0;
        bool inHtmlTag = false;
        for (int i = 0; i < text.Length; i++) {
            char c = text[i];
            if (c == '<') {
                inHtmlTag = true;
            }

            if (c == '>') {
                inHtmlTag = false;
            }

            if (!inHtmlTag) {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// 把带格式化内容的文本转换成含富文本格式的文本。
    /// 比如输入： "1#2$3"，得到的是 "1<color=orange>2</color><color=red>3</color>"
    /// </summary>
    /// <param name="formattedText">带格式的文本</param>
    /// <returns></returns>
    public static string FormatTextToRich(string formattedText) {
        StringBuilder result = new StringBuilder();
        //解析每个字符
        for (int j = 0; j < formattedText.Length; j++) {
            // A colour marker always uses up exactly the next character, even if that is another
            // marker. For example, "#$a" gives "<color=orange>$</color>a". A marker at the very
            // end has nothing to colour and is dropped.
            char item = formattedText[j];
            string colorName = string.Empty;
            if (item.ToString() == "*") {
                colorName = "lime";
            }
            if (item.ToString() == "#") {
                colorName = "orange";
            }
            if (item.ToString() == "$") {
                colorName = "red";
            }

            // '|' is checked first; it maps to no colour and becomes a newline.
            if (item.ToString() == "|") {
                //换行
                result.Append('\n');

            } else if (string.IsNullOrEmpty(colorName)) {
                //普通字符
                result.Append(item);

            } else if (j + 1 < formattedText.Length) {
                //变颜色
                result.AppendFormat("<color={0}>{1}</color>", colorName, formattedText[j + 1]);
                //跳过下一个字符
                j++;
            }
        }
        return result.ToString();
    }
    #endregion

    #region 弹出窗口
    /// <summary>
    /// Every popup helper below is parented to this object. When no object has the "Root" tag they
    /// create nothing, and any callbacks passed in are never run.
    /// </summary>
    public static Transform GetCurrentRootUI() {
        GameObject go = GameObject.FindGameObjectWithTag("Root");
        return go == null ? null : go.transform;
    }

    /// <summary>
    /// Each popup helper works the same way: instantiate the prefab at the given resource path
    /// under the root, get its controller component, then give it the data.
    /// </summary>
    public static void ShowConfirmBox(string message, System.Action yes, System.Action no = null, Sprite image = null) {
        Transform root = GetCurrentRootUI();
        if (root != null) {
            var go = AlleriaUnity.Instantiate<GameObject>("Common/ConfirmBox", root);
            ConfirmBoxController controller = go.GetComponent<ConfirmBoxController>();
            controller.Image = image;
            controller.Show(message, yes, no);
        }
    }

    /// <summary>
    /// Reuses the confirm-box prefab, but calls Input instead of Show, so the typed string goes to
    /// the callback.
    /// </summary>
    public static void ShowInputBox(string message, Action<string> input) {
        Transform root = GetCurrentRootUI();
        if (root != null) {
            var go = AlleriaUnity.Instantiate<GameObject>("Common/ConfirmBox", root);
            ConfirmBoxController controller = go.GetComponent<ConfirmBoxController>();
            controller.Input(message, input);
        }
    }

    public static void ShowGameLoad() {
        Transform root = GetCurrentRootUI();
        if (root != null) {
            // The save list prefab lives under the Title resources and is opened here in Load
            // mode.
            var go = AlleriaUnity.Instantiate<GameObject>("Title/palSave", root);
            SaveSelectController controller = go.GetComponent<SaveSelectController>();
            controller.Show(SaveSelectController.Usage.Load);
        }
    }

    /// <summary>
    /// The settings controller receives the scene name and a flag for whether to show the load-game
    /// option.
    /// </summary>
    public static void ShowSetting(string sceneName, bool showLoadGame = true) {
        Transform root = GetCurrentRootUI();
        if (root != null) {
            var go = AlleriaUnity.Instantiate<GameObject>("Common/Setting", root);
            SettingController controller = go.GetComponent<SettingController>();
            controller.SceneName = sceneName;
            controller.NeedLoadGame = showLoadGame;
        }
    }

    /// <summary>
    /// The current general defaults to null and is passed through to LoadGenerals.
    /// </summary>
    public static void ShowGeneralPanel(General[] generals, General current = null) {
        Transform root = GetCurrentRootUI();
        if (root != null) {
            var go = AlleriaUnity.Instantiate<GameObject>("Common/GeneralPanel", root);
            GeneralPanel controller = go.GetComponent<GeneralPanel>();
            controller.LoadGenerals(generals, current);
        }
    }

    /// <summary>
    /// The position goes straight to Spawn, which places the comment bubble.
    /// </summary>
    public static void ShowComments(Vector2 position, string message) {
        Transform root = GetCurrentRootUI();
        if (root != null) {
            var go = AlleriaUnity.Instantiate<GameObject>("Common/Comments", root);
            Comments controller = go.GetComponent<Comments>();
            controller.Spawn(position, message);
        }
    }

    public static void ShowNotification(string title, string content) {
        Transform root = GetCurrentRootUI();
        if (root != null) {
            var go = AlleriaUnity.Instantiate<GameObject>("Common/Notification", root);
            NotificationController controller = go.GetComponent<NotificationController>();
            controller.Show(title, content);
        }
    }

    /// <summary>
    /// The three list popups that follow take no data and only call Show on their controllers.
    /// </summary>
    public static void ShowAllGenerals() {
        Transform root = GetCurrentRootUI();
        if (root != null) {
            var go = AlleriaUnity.Instantiate<GameObject>("Common/AllGenerals", root);
            AllGenerals controller = go.GetComponent<AllGenerals>();
            controller.Show();
        }
    }

    public static void ShowAllCities() {
        Transform root = GetCurrentRootUI();
        if (root != null) {
            var go = AlleriaUnity.Instantiate<GameObject>("Common/AllCities", root);
            AllCities controller = go.GetComponent<AllCities>();
            controller.Show();
        }
    }

    public static void ShowAllTasks() {
        Transform root = GetCurrentRootUI();
        if (root != null) {
            var go = AlleriaUnity.Instantiate<GameObject>("Common/AllTasks", root);
            AllTasks controller = go.GetComponent<AllTasks>();
            controller.Show();
        }
    }
    #endregion

    #region Tween动画
    /// <summary>
    /// Returns early for an inactive object, so a hidden panel is not moved again. The disable
    /// handler is attached before the 0.4-second move starts, and easeInCubic speeds the panel up
    /// as it leaves.
    /// </summary>
    public static void MoveOut(GameObject go, Vector2 direction, bool disableAfter = true) {
        if (!go.activeSelf) {
            return;
        }

        Vector2 destination = _getMoveDestination(go.transform.localPosition, direction);
        if (disableAfter) {
            iTweenHelper.AttachiTweenCompleteEvent(go, _disableGameObject, go);
        }
        iTweenHelper.LocalMoveTo(go, destination, 0.4f, easetype: iTween.EaseType.easeInCubic);
    }

    /// <summary>
    /// The direction is the way the panel travels. It starts one screen away on the opposite side,
    /// then slides to the destination. For example, left with destination (0,0) and a screen width
    /// of 1280 starts it at (1280,0). It only runs for inactive objects, mirroring MoveOut.
    /// </summary>
    public static void MoveIn(GameObject go, Vector2 destination, Vector2 direction) {
        if (go.activeSelf) {
            return;
        }
        go.transform.localPosition = _getMoveDestination(destination, -direction);
        go.SetActive(true);
        iTweenHelper.LocalMoveTo(go, destination, 0.4f, easetype: iTween.EaseType.easeOutCubic);
    }

    /// <summary>
    /// Only the exact unit vectors up, down, left and right shift the position. Vertical moves use
    /// Screen.height and horizontal moves use Screen.width. Any other vector returns the position
    /// unchanged, so the tween would not move.
    /// </summary>
    private static Vector2 _getMoveDestination(Vector2 currentPosition, Vector2 direction) {
        Vector2 destination = currentPosition;
        if (direction == Vector2.up || direction == Vector2.down) {
            destination += direction * Screen.height;
        }

        if (direction == Vector2.left || direction == Vector2.right) {
            destination += direction * Screen.width;
        }
        return destination;
    }

    /// <summary>
    /// Completion handler for MoveOut and ScaleOut; the argument must be the GameObject that was
    /// animated.
    /// </summary>
    private static void _disableGameObject(object obj) {
        ((GameObject)obj).SetActive(false);
    }

    /// <summary>
    /// Unlike MoveOut, this does not check whether the object is active. It shrinks the object to
    /// zero over 0.6 seconds, then optionally disables it.
    /// </summary>
    public static void ScaleOut(GameObject go, bool disableAfter = true) {
        if (disableAfter) {
            iTweenHelper.AttachiTweenCompleteEvent(go, _disableGameObject, go);
        }
        iTweenHelper.ScaleTo(go, Vector2.zero, 0.6f, easetype: iTween.EaseType.easeOutCubic);
    }

    /// <summary>
    /// The object's current localScale is the target. It starts at half that size and grows back
    /// over 0.3 seconds, for example from (0.5,0.5) to (1,1); easeInOutBack overshoots slightly.
    /// </summary>
    public static void ScaleIn(GameObject go) {
        var scale = go.transform.localScale;
        go.SetActive(true);
        go.transform.localScale = scale * 0.5f;
        iTweenHelper.ScaleTo(go, scale, 0.3f, easetype: iTween.EaseType.easeInOutBack);
    }

    /// <summary>
    /// Uses the last Canvas in the array returned by FindObjectsOfType. The scene load is attached
    /// as the completion handler, so the scene only switches after the fade. A null or empty scene
    /// name just fades.
    /// </summary>
    public static void FadeOut(string sceneName) {
        Canvas canvas = UnityEngine.Object.FindObjectsOfType<Canvas>().LastOrDefault();
        if (canvas != null) {
            var go = canvas.gameObject;
            if (!string.IsNullOrEmpty(sceneName)) {
                iTweenHelper.AttachiTweenCompleteEvent(go, _loadNewScene, sceneName);
            }
            iTweenHelper.UIFadeOut(go);
        }
    }

    /// <summary>
    /// Picks the canvas the same way as FadeOut, with no completion handler.
    /// </summary>
    public static void FadeIn() {
        Canvas canvas = UnityEngine.Object.FindObjectsOfType<Canvas>().LastOrDefault();
        if (canvas != null) {
            iTweenHelper.UIFadeIn(canvas.gameObject);
        }
    }

    /// <summary>
    /// Receives the scene name that FadeOut attached as the completion argument.
    /// </summary>
    private static void _loadNewScene(object name) {
        AlleriaScene.ToScene(name.ToString());
    }
    #endregion

    #region 资源获取

    /// <summary>
    /// Gives scenario 3 and "Battle" the path "Scenario/3/Battle", with "Scenario/1/Battle" passed
    /// as the second candidate path.
    /// </summary>
    public static AudioClip GetMusicByScenario(int scenarioId, string sceneName) {
        return AlleriaUnity.LoadAny<AudioClip>("Scenario/" + scenarioId + "/" + sceneName, "Scenario/1/" + sceneName);
    }

    /// <summary>
    /// The effect prefab is created as a child of the given object's transform.
    /// </summary>
    public static void PlayEffect(GameObject go, string effectName) {
        AlleriaUnity.Instantiate<GameObject>(effectName, go.transform, true);
    }

    public static Sprite GetEquipmentImage(Equipment equipment) {
        return AlleriaUnity.Load<Sprite>("Equipment/image" + equipment.Id);
    }

    public static Sprite GetGeneralImage(General general) {
        // An AvatarId of 0 means the general uses its own Id. For example, Id 12 with AvatarId 0
        // loads "Face/general12", while AvatarId 5 loads "Face/general5".
        short id = general.AvatarId == 0 ? general.Id : general.AvatarId;
        return GetGeneralImage(id);
    }

    public static Sprite GetPeopleImage() {
        // The number from GameMath.Rand(0, 9) picks which numbered people portrait to load.
        return AlleriaUnity.Load<Sprite>("Face/people" + GameMath.Rand(0, 9));
    }

    public static Sprite GetGeneralImage(int id) {
        return AlleriaUnity.Load<Sprite>("Face/general" + id);
    }

    public static Sprite GetBattleFieldImage(City city) {
        // The city's BattleFieldId picks the map, and "map1" is passed as the second candidate.
        return AlleriaUnity.LoadAny<Sprite>("Battle/BattleField/map" + city.BattleFieldId, "Battle/BattleField/map1");
    }

    public static Sprite GetFightFieldImage(FightField field) {
        // A null field uses background 1.
        int id = field != null ? field.Id : 1;
        return AlleriaUnity.Load<Sprite>("Fight/fightback" + id);
    }

    public static void GetFightUnitImages(FightUnit unit, out Sprite[] moveSprites, out Sprite[] attackSprites) {
        // Suffix 2 marks AI-controlled corps and 1 the player's. A general unit's base name
        // becomes "Adviser" when not military, followed by the sex byte. For example, a player
        // adviser with sex byte 1 gives "Adviser11" and "Adviser1Attack1". SkillLogic may then
        // rewrite both names through ref before all frames are loaded.
        int flag = unit.Army.BattleArmy.Corps.IsAI ? 2 : 1;
        string baseName = unit.Type.ToString();
        if (unit.Type == FightUnitType.General) {
            if (!unit.Army.General.Data.IsMilitary) {
                baseName = "Adviser";
            }
            baseName += (byte)unit.Army.BattleArmy.General.Data.Sex;
        }
        string moveString = baseName + flag;
        string attackString = baseName + "Attack" + flag;
        SkillLogic.ApplyFightSpriteName(unit, ref moveString, ref attackString);
        moveSprites = AlleriaUnity.LoadAll<Sprite>("Fight/Units/" + moveString);
        attackSprites = AlleriaUnity.LoadAll<Sprite>("Fight/Units/" + attackString);
    }

    public static GameObject GetBattleStrategyEffect(BattleStrategy strategy, Transform parent, Vector2 position) {
        // The strategy's byte value picks the effect prefab, which is created under the given
        // parent at the given position.
        return AlleriaUnity.Instantiate<GameObject>("Battle/Strategy/Effect" + (byte)strategy, parent, position, true, true);
    }

    public static Sprite GetBattleStrategyImage(BattleStrategy strategy) {
        // Strategy images are numbered by the enum's byte value, as task images are below.
        return AlleriaUnity.Load<Sprite>("Battle/Strategy/Image" + (byte)strategy);
    }

    public static Sprite GetTaskImage(TaskType type) {
        return AlleriaUnity.Load<Sprite>("Task/tasktype" + (byte)type);
    }

    /// <summary>
    /// Returns true as soon as any character's code is 128 or above, so any non-ASCII character
    /// counts, not only Chinese. Empty or all-ASCII input returns false.
    /// </summary>
    public static bool IsChinaString(this string CString)  {
        bool BoolValue = false;
        for (int i = 0; i < CString.Length; i++) {
            if (Convert.ToInt32(Convert.ToChar(CString.Substring(i, 1))) < Convert.ToInt32(Convert.ToChar(128))) {
                BoolValue = false;
            } else {
                return BoolValue = true;
            }
        }
        return BoolValue;
    }
    #endregion

    #endregion
}
