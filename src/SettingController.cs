/*
 * Binds the settings panel's toggles, volume slider and betrayal-level toggles to the shared
 * GameInstance settings. Start loads the saved settings into the controls, Update copies the
 * controls back to GameInstance every frame, and OnDisable writes them to storage. SceneName and
 * NeedLoadGame must be set after Awake and before Start. Awake resets them, and Start uses them to
 * choose which extra buttons appear.
 */
using UnityEngine;
using UnityEngine.UI;
using Game;
using Game.Logic;

/// <summary>
/// 设置界面的表示器。
/// </summary>
public class SettingController : MonoBehaviour
{
    /// <summary>
    /// 是否开启音效。
    /// </summary>
    private Toggle _music;

    /// <summary>
    /// 是否开启地图线。
    /// </summary>
    private Toggle _mapLine;

    /// <summary>
    /// 武将不死。
    /// </summary>
    private Toggle _generalNeverDie;

    /// <summary>
    /// 是否特殊武将。
    /// </summary>
    private Toggle _specialGeneral;

    /// <summary>
    /// 音量设置。
    /// </summary>
    private SliderBar _volumeSlider;

    /// <summary>
    /// 叛逆度。
    /// </summary>
    private Toggle[] _betrayLevels;

    /// <summary>
    /// 从哪个场景打开这个菜单，决定了保存/读取菜单的显示。
    /// </summary>
    public string SceneName
    {
        get;
        set;
    }

    /// <summary>
    /// 当前场景在保存后才会读取游戏。
    /// </summary>
    public bool NeedLoadGame
    {
        get;
        set;
    }

    /// <summary>
    /// 初始化。
    /// </summary>
    void Awake()
    {
        _music = transform.Find("Options/Music").GetComponent<Toggle>();
        _mapLine = transform.Find("Options/MapLine").GetComponent<Toggle>();
        _generalNeverDie = transform.Find("Options/GeneralNeverDie").GetComponent<Toggle>();
        _specialGeneral = transform.Find("Options/SpecialGeneral").GetComponent<Toggle>();
        _volumeSlider = transform.Find("Options/Volumn/Silder").GetComponent<SliderBar>();
        _betrayLevels = transform.Find("Options/BetrayLevel").GetComponentsInChildren<Toggle>();
        // By default the Load button is shown and no scene is assumed, which hides BattleSave.
        NeedLoadGame = true;
        SceneName = string.Empty;
    }

    /// <summary>
    /// 初始化后被执行。
    /// </summary>
    void Start()
    {
        GameInstance.LoadSetting();

        _music.isOn = GameInstance.Music;
        _mapLine.isOn = GameInstance.MapLine;
        _generalNeverDie.isOn = GameInstance.GeneralNeverDie;
        _specialGeneral.isOn = GameInstance.SpecialGeneral;
        // Volume is stored from 0 to 1 and the slider uses whole numbers, so 0.75 becomes 75; the
        // int cast drops any fraction.
        _volumeSlider.CurrentValue = (int)(GameInstance.Volume * 100);
        for (int i = 0; i < _betrayLevels.Length; i++)
        {
            // Only the toggle whose index equals the stored level is switched on.
            _betrayLevels[i].isOn = i == GameInstance.BetrayLevel;
        }

        // Saving mid-battle is offered only in the battle scene, while a battle exists and the
        // current side is the player's side.
        transform.Find("BattleSave").gameObject.SetActive(SceneName == "Battle" && BattleLogic.Current != null && BattleLogic.GetCurrentSide() == BattleLogic.Current.PlayerSide);
        transform.Find("Load").gameObject.SetActive(NeedLoadGame);
    }

    /// <summary>
    /// 结束界面前执行。
    /// </summary>
    void OnDisable()
    {
        GameInstance.SaveSetting();
    }

    /// <summary>
    /// 每次更新时被执行。
    /// </summary>
    void Update()
    {
        GameInstance.Music = _music.isOn;
        GameInstance.MapLine = _mapLine.isOn;
        GameInstance.GeneralNeverDie = _generalNeverDie.isOn;
        GameInstance.SpecialGeneral = _specialGeneral.isOn;
        GameInstance.Volume = _volumeSlider.CurrentValue / 100.0f;
        // Applying the volume every frame lets slider changes be heard immediately.
        AlleriaUnity.SetGlobalAudioVolume(GameInstance.Volume);
        for (int i = 0; i < _betrayLevels.Length; i++)
        {
            // If several toggles are on, the highest index wins, because later matches overwrite
            // earlier ones.
            if (_betrayLevels[i].isOn)
            {
                GameInstance.BetrayLevel = i;
            }
        }
    }

    /// <summary>
    /// 收起菜单。
    /// </summary>
    public void Close()
    {
        // Deactivating first triggers OnDisable, so the settings are saved before the object is
        // destroyed.
        gameObject.SetActive(false);
        DestroyObject(gameObject);
    }

    /// <summary>
    /// 重新开始。
    /// </summary>
    public void Restart()
    {
        GameUI.ShowConfirmBox("是否回到标题画面重新开始", () =>
        {
            Close();
            GameUI.FadeOut("Title");
        });
    }

    /// <summary>
    /// 读取游戏。
    /// </summary>
    public void LoadGame()
    {
        GameUI.ShowGameLoad();
    }

    /// <summary>
    /// 保存战斗。
    /// </summary>
    public void SaveBattle()
    {
        GameUI.ShowConfirmBox("是否中断当前的战役，并回到标题画面？", () =>
        {
            Close();
            // Close runs first, so the settings are stored too; the battle's data is then saved
            // and the game returns to the title.
            GameData.SaveCurrentBattle(BattleLogic.Current.Data);
            GameUI.FadeOut("Title");
        });
    }
}
