/*
 * Drives the map scene's turn loop. Each month StartTurn checks for victory or defeat and plays
 * the month's events one by one. PlayTurn then walks the stored kingdom queue: AI kingdoms produce
 * event lists, and the player gets control until their commands run out. Event playback is a chain
 * of callbacks through ResultController, where finishing one shown event calls the next step, so
 * _events, _currentEventIndex and _gamePlay.CurrentKingdomIndex are shared cursors advanced only
 * inside that chain. An attack on a player city pauses the chain for general selection and a
 * battle scene, and StartTurn resumes from the saved queue afterwards.
 */
using System;
using System.Linq;
using Game;
using Game.AI;
using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public partial class Main : MonoBehaviour
{
    /// <summary>
    /// City last chosen on the map. It may be null or a city the player does not own, and
    /// SelectCity, UpdateHelp and UpdateHeader each handle those cases.
    /// </summary>
    private City SelectedCity;
    private GamePlay _gamePlay;
    /// <summary>
    /// Kingdoms in turn order for the current month, rebuilt by GetCurrentKingdomQueue;
    /// _gamePlay.CurrentKingdomIndex indexes into this array.
    /// </summary>
    private Kingdom[] _kingdoms;
    /// <summary>
    /// Event list being played back. It is reused for month events, an AI kingdom's events and a
    /// single battle-result event, each time with _currentEventIndex reset to 0.
    /// </summary>
    private GameEvent[] _events;
    /// <summary>
    /// Position of the next event in _events. It is incremented before the event is shown, so the
    /// callback chain re-enters at the following one.
    /// </summary>
    private int _currentEventIndex;

    private Transform _imgHeader;
    private Transform _imgHelp;
    private Transform _palDomination;
    private Transform _palResult;
    private Transform _palBack;

    private DominationController _domination;
    private ResultController _result;
    private GeneralSelectController _generalSelect;

    private GameBaseController _baseCtrl;
    private Button _allTasks;

    /// <summary>
    /// False only during the player's own turn (set in StartMyTurn); set true whenever other
    /// kingdoms act or a scene fade starts.
    /// </summary>
    public bool DisableCities { get; private set; }

    public void Awake()
    {
        // In the Windows editor a demo game play is created before GetGamePlay is read, letting
        // the scene open directly.
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            GameData.StartDemoGamePlay(3, 1);
        }

        GameInstance.RecycleResource();
        // _gamePlay holds the turn state that the rest of this class reads and advances: year,
        // month, queue, indices, command count and status.
        _gamePlay = GameData.GetGamePlay();

        var music = GetComponent<AudioSource>();
        music.clip = GameUI.GetMusicByScenario(_gamePlay.ScenarioId, "Main");
        music.Play();

        _imgHeader = transform.Find("imgHeader");
        _imgHelp = transform.Find("imgHelp");
        _palDomination = transform.Find("palDomination");
        _palResult = transform.Find("palResult");
        _palBack = transform.Find("palBack");
        _domination = transform.GetComponentInChildren<DominationController>();
        _result = transform.GetComponentInChildren<ResultController>();
        _baseCtrl = GetComponent<GameBaseController>();
        _generalSelect = transform.Find("imgGeneralSelect").GetComponent<GeneralSelectController>();
        _allTasks = transform.Find("AllTasks").GetComponent<Button>();

        // The settings dialog is told whether no result message is currently showing.
        transform.Find("Setting").GetComponent<Button>().onClick
                 .AddListener(() => { GameUI.ShowSetting("Main", !_result.Showing); });
        transform.Find("AllGenerals").GetComponent<Button>().onClick
                 .AddListener(() => { GameUI.ShowAllGenerals(); });
        transform.Find("AllCities").GetComponent<Button>().onClick
                 .AddListener(() => { GameUI.ShowAllCities(); });
        _allTasks.onClick.AddListener(() => { GameUI.ShowAllTasks(); });
    }

    private void Start()
    {
        _palDomination.gameObject.SetActive(false);
        _palResult.gameObject.SetActive(false);
        // The first turn is scheduled half a second after Start rather than run inside it, while
        // the fade-in plays.
        this.Invoke(StartTurn, 0.5f);
        GameUI.FadeIn();
        transform.Find("Version").GetComponent<Text>().text = Application.version;
        DisableCities = true;
        // Starting the timer at 1 makes the first LateUpdate refresh the clock and task count at
        // once instead of after a second.
        _updateTimer = 1;
    }

    /// <summary>
    /// Kingdom event being played. It is kept in a field because StartPlayerDefendBattle is reached
    /// later, from the general selection callback, and needs its RelatedBattle.
    /// </summary>
    private Game.Data.GameEvent _currentEvent;

    private void LateUpdate()
    {
        // Debug keys: R and L apply the resource and level cheats to the selected city.
        if (GameInstance.DebugMode)
        {
            if (Input.GetKeyDown(KeyCode.R))
            {
                CheatLogic.CityFullResource(SelectedCity);
            }

            if (Input.GetKeyDown(KeyCode.L))
            {
                CheatLogic.CityFullLevel(SelectedCity);
            }
        }

        _updateTimer += Time.deltaTime;
        // Once per second the play time and task count are refreshed; the all-tasks button is
        // disabled when there are no tasks.
        if (_updateTimer >= 1)
        {
            _imgHeader.Find("txtPlayTime").GetComponent<Text>().text = GameUI.FormatTime(_gamePlay.PlayTime);
            var taskCount = _gamePlay.Tasks.Count;
            _allTasks.transform.Find("Number/Text").GetComponent<Text>().text = taskCount.ToString();
            _allTasks.interactable = taskCount > 0;
            _updateTimer = 0;
        }
    }

    private float _updateTimer;

    /// <summary>
    /// Entry point for each month and for resuming after a load or a battle scene. Victory and
    /// defeat are checked first, so no month starts once one active kingdom remains or the player's
    /// kingdom has stopped running.
    /// </summary>
    public void StartTurn()
    {
        UpdateHeader();

        // Exactly one active kingdom left means that kingdom has won, whether or not it is the
        // player's.
        if (GameData.GetAllActiveKingdoms().Length == 1)
        {
            _win(GameData.GetAllActiveKingdoms()[0]);
            return;
        }

        if (_gamePlay.PlayerKingdom.Status != KingdomStatus.Running)
        {
            _lose();
            return;
        }

        _toggleSeasonMap();

        // Resuming a loaded save: the stored queue and index are reused and control goes straight
        // to the player, without month events.
        if (_gamePlay.Status == GamePlayStatus.LoadingGame)
        {
            GamePlayLogic.CheckAndAdapt(_gamePlay);
            _gamePlay.Status = GamePlayStatus.Running;
            GetCurrentKingdomQueue(false);
            _gamePlay.CurrentKingdom = _gamePlay.PlayerKingdom;
            PlayMyTurn();
        }
        else if (_gamePlay.Status == GamePlayStatus.BattleToMain)
        {
            // Returning from a battle scene: the stored queue is kept, so CurrentKingdomIndex
            // still points at the same kingdom.
            GetCurrentKingdomQueue(false);
            Action nextAction = null;
            // After an attack the player's turn continues. After a defence, _events is replaced by
            // the battle-result event alone, so finishing it advances to the next kingdom.
            if (BattleLogic.Current.PlayerSide == BattleSide.Attack)
            {
                nextAction = PlayMyTurn;
            }
            else if (BattleLogic.Current.PlayerSide == BattleSide.Defence)
            {
                _events = new[] {GameEventLogic.GetBattleResultEvent(BattleLogic.Current)};
                _currentEventIndex = 0;
                nextAction = _performKingdomEvents;
            }

            // The continuation runs one second later. If the battle's target kingdom is now
            // extinct, an extinction notice is shown first and then the chosen next step.
            this.Invoke(() =>
                        {
                            _gamePlay.Status = GamePlayStatus.Running;
                            if (BattleLogic.Current.TargetKingdom.Status == KingdomStatus.Extinct)
                            {
                                _result.ShowEventMessage
                                        (new GameEvent(GameEventType.Extinct, "势力灭亡")
                                         {
                                             Description =
                                                 string.Format("{0}退出历史舞台,永远消逝在历史的长河中!",
                                                               GameUI.Danger(BattleLogic.Current.TargetKingdom.Name))
                                         },
                                         nextAction);
                            }
                            else
                            {
                                nextAction();
                            }
                        }, 1);
        }
        else
        {
            // New month: the queue is rebuilt from active kingdoms, both cursors reset, and
            // StartMonth supplies the month's events.
            GetCurrentKingdomQueue(true);
            _gamePlay.CurrentKingdomIndex = 0;
            _currentEventIndex = 0;
            _events = GamePlayLogic.StartMonth(_gamePlay);
            // In month 1 a summary naming the highest- and lowest-Score kingdoms precedes the
            // month events; e.g. with scores 40, 25 and 10 it names the 40 and the 10 kingdom.
            if (_gamePlay.Month == 1)
            {
                _result.ShowMessage(string.Format("公元{0}年开始了,各地群雄并起|" +
                                                  "当前国内最大势力是:{2} 最弱势力是:{3}",
                                                  GameUI.Warning(_gamePlay.Year),
                                                  GameUI.Warning(_gamePlay.Month),
                                                  GameUI.Success(_kingdoms
                                                      .OrderByDescending(k => k.Score).First().Name),
                                                  GameUI.Danger(_kingdoms
                                                      .OrderByDescending(k => k.Score).Last().Name)),
                                    _performMonthEvents);
            }
            else
            {
                _performMonthEvents();
            }

            UpdateHelp("<color=lime>月度事件开始</color>");
        }
    }

    /// <summary>
    /// Fills _kingdoms. With refresh or no stored queue, it takes the active kingdoms and stores
    /// their ids on _gamePlay. Otherwise it maps the stored ids back to kingdoms, so kingdoms that
    /// stopped running mid-month keep their slot and CurrentKingdomIndex stays aligned; PlayTurn
    /// skips them.
    /// </summary>
    private void GetCurrentKingdomQueue(bool refresh)
    {
        if (_gamePlay.CurrentKingdomQueue == null || refresh)
        {
            _kingdoms = GameData.GetAllActiveKingdoms();
            _gamePlay.CurrentKingdomQueue = _kingdoms.Select(k => k.Id).ToArray();
        }
        else
        {
            _kingdoms = _gamePlay.CurrentKingdomQueue.Select(GameData.GetKingdomById).ToArray();
        }
    }

    /// <summary>
    /// Plays month events one per call. Each event is applied by GameEventLogic.Perform before its
    /// message, and the message's completion calls back here; past the end, kingdom turns begin.
    /// </summary>
    private void _performMonthEvents()
    {
        if (_currentEventIndex >= _events.Length)
        {
            PlayTurn();
            return;
        }

        var eve = _events[_currentEventIndex];
        GameEventLogic.Perform(eve);
        _currentEventIndex++;
        _result.ShowEventMessage(eve, _performMonthEvents);
    }

    /// <summary>
    /// Advances through _kingdoms from CurrentKingdomIndex. The player's kingdom gets its command
    /// count and the map. A running AI kingdom gets its count, produces events via
    /// AIMethod.Kingdom_Domination and plays them after a banner. Any other kingdom is skipped by
    /// recursing. Past the last kingdom the month ends and StartTurn runs again.
    /// </summary>
    public void PlayTurn()
    {
        DisableCities = true;
        if (_gamePlay.CurrentKingdomIndex >= _kingdoms.Length)
        {
            GamePlayLogic.NextMonth(_gamePlay);
            StartTurn();
            return;
        }

        _gamePlay.CurrentKingdom = _kingdoms[_gamePlay.CurrentKingdomIndex];

        if (_gamePlay.CurrentKingdom == _gamePlay.PlayerKingdom)
        {
            _gamePlay.CommandCount = KingdomLogic.GetCommandCount(_gamePlay.PlayerKingdom);
            StartMyTurn();
        }
        else if (_gamePlay.CurrentKingdom.Status == KingdomStatus.Running)
        {
            _gamePlay.CommandCount = KingdomLogic.GetCommandCount(_gamePlay.CurrentKingdom);
            _events = AIMethod.Kingdom_Domination(_gamePlay.CurrentKingdom, _gamePlay);
            UpdateHelp("<color=lime>" + _gamePlay.CurrentKingdom.Name + "</color> 战略中...");
            _result.ShowKingdomMessage(_gamePlay.CurrentKingdom, () =>
                                                                 {
                                                                     _currentEventIndex = 0;
                                                                     _performKingdomEvents();
                                                                 });
        }
        else
        {
            _gamePlay.CurrentKingdomIndex++;
            PlayTurn();
        }
    }

    /// <summary>
    /// Plays the current AI kingdom's events. After the last one the index moves on and PlayTurn is
    /// invoked by name after 0.15 seconds, so PlayTurn must remain a method of this component under
    /// that exact name.
    /// </summary>
    private void _performKingdomEvents()
    {
        if (_currentEventIndex >= _events.Length)
        {
            _gamePlay.CurrentKingdomIndex++;
            Invoke("PlayTurn", 0.15f);
            return;
        }

        _currentEvent = _events[_currentEventIndex];
        _currentEventIndex++;
        // An attack on a player city stops the chain. After its message the player picks
        // defenders, and the battle scene takes over instead of calling back here.
        if (_currentEvent.Type == GameEventType.AttackPlayerCity)
        {
            var myBattle = _currentEvent.RelatedBattle;
            _result.ShowEventMessage(_currentEvent, () =>
                                                    {
                                                        var city = myBattle.TargetCity;
                                                        // Leaders are excluded because
                                                        // StartPlayerDefendBattle adds the city leader
                                                        // itself; with no other generals the battle starts
                                                        // at once with the leader alone.
                                                        var generals = city.GetGenerals().Where(g => !g.IsLeader)
                                                                            .ToArray();
                                                        if (generals.Length == 0)
                                                        {
                                                            StartPlayerDefendBattle(new General[0]);
                                                        }
                                                        else
                                                        {
                                                            _result.Hide();
                                                            UpdateHelp(string.Format("请选择参加<color=orange>{0}</color>防御战的武将？",
                                                                                     city.Name), null, false);
                                                            // The selection list is sorted by Military, highest
                                                            // first, with no filter; StartPlayerDefendBattle
                                                            // receives the chosen generals.
                                                            _generalSelect.OrderProperty = "Military";
                                                            _generalSelect.OrderDesc = true;
                                                            _generalSelect.Filter = GeneralFilter.All;
                                                            _generalSelect.ShowForSelect(generals,
                                                                                       StartPlayerDefendBattle,
                                                                                       GeneralSelectMode.Multiple, 9, 0);
                                                        }
                                                    });
        }
        else
        {
            _result.ShowEventMessage(_currentEvent, _performKingdomEvents);
        }
    }

    /// <summary>
    /// Starts the defence battle with the target city's leader plus the chosen generals (possibly
    /// none), then fades to the battle scene. StartTurn's BattleToMain branch is the path back.
    /// </summary>
    private void StartPlayerDefendBattle(General[] selectGenerals)
    {
        var myBattle = _currentEvent.RelatedBattle;
        var leader = myBattle.TargetCity.GetLeader();
        BattleLogic.StartMyDefenceBattle(myBattle, leader, selectGenerals);
        ShowBattleScene();
    }

    /// <summary>
    /// Hands control to the player: hides any message, re-selects the last city to refresh the
    /// order panel and help text, and enables city clicks.
    /// </summary>
    public void StartMyTurn()
    {
        _result.Hide();
        SelectCity(SelectedCity);
        DisableCities = false;
    }

    /// <summary>
    /// Called after a player command completes and on resume. With commands left, the player keeps
    /// the turn. At zero or below the panels close, the game is auto-saved and the next kingdom
    /// plays.
    /// </summary>
    public void PlayMyTurn()
    {
        if (_gamePlay.CommandCount <= 0)
        {
            _result.Hide();
            _domination.Hide();
            _domination.Enabled = false;
            GameData.AutoSaveGamePlay();
            _gamePlay.CurrentKingdomIndex++;
            PlayTurn();
        }
        else
        {
            StartMyTurn();
        }
    }

    /// <summary>
    /// Only a city owned by the player opens the order panel; null or a foreign city hides it and
    /// prompts for a choice. The domination controller is enabled in both cases.
    /// </summary>
    public void SelectCity(City city = null)
    {
        _domination.Enabled = true;
        SelectedCity = city;
        if (SelectedCity != null && _gamePlay.PlayerKingdom.HasCity(SelectedCity))
        {
            _domination.ShowOrder(SelectedCity);
        }
        else
        {
            _domination.Hide();
            UpdateHelp("<color=lime>请选择您管辖的城市</color>");
        }

        UpdateHeader();
    }

    public void ToggleHelp(bool show)
    {
        _imgHelp.gameObject.SetActive(show);
    }

    /// <summary>
    /// Help text priority is an explicit msg, then the selected city's ownership, then the
    /// remaining command count. The button's listener and interactable flag change only when click
    /// is given, so calls without click leave the previous handler in place.
    /// </summary>
    public void UpdateHelp(string msg = null, Action click = null, bool enabled = true)
    {
        ToggleHelp(true);
        var helpText = "您还有<color=lime>" + _gamePlay.CommandCount + "</color>个命令书,请选择城市";
        if (!string.IsNullOrEmpty(msg))
        {
            helpText = msg;
        }
        else if (SelectedCity != null)
        {
            if (_gamePlay.PlayerKingdom.HasCity(SelectedCity))
            {
                helpText = string.Format("<color=green>{0}</color> 等待您下达命令!",
                                         SelectedCity.Name);
            }
            else
            {
                helpText = string.Format("<color=brown>{0}</color> 不是您的城市!",
                                         SelectedCity.Name);
            }
        }

        _imgHelp.GetChild(0).GetComponent<Text>().text = helpText;
        var button = _imgHelp.GetComponent<Button>();
        if (click != null)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => { click(); });
            button.interactable = enabled;
        }
    }

    /// <summary>
    /// Refreshes the year, month, scenario and difficulty, and the selected city and its kingdom,
    /// which are blank when absent. The command count is left blank at zero or below.
    /// </summary>
    public void UpdateHeader()
    {
        _imgHeader.Find("txtYear").GetComponent<Text>().text = _gamePlay.Year.ToString();
        _imgHeader.Find("txtMonth").GetComponent<Text>().text = _gamePlay.Month.ToString();
        _imgHeader.Find("txtScenarioName").GetComponent<Text>().text = _gamePlay.ScenarioName + "(" +
                                                                       _gamePlay.Difficulty.GetDescription() +
                                                                       ")";
        if (SelectedCity != null)
        {
            _imgHeader.Find("txtCityName").GetComponent<Text>().text = SelectedCity.Name;
            var kingdom = SelectedCity.GetKingdom();
            _imgHeader.Find("txtKingName").GetComponent<Text>().text = kingdom != null ? kingdom.Name : string.Empty;
        }
        else
        {
            _imgHeader.Find("txtCityName").GetComponent<Text>().text = string.Empty;
            _imgHeader.Find("txtKingName").GetComponent<Text>().text = string.Empty;
        }


        _imgHeader.Find("txtCommandNum").GetComponent<Text>().text = _gamePlay.CommandCount > 0
                                                                         ? _gamePlay.CommandCount.ToString()
                                                                         : string.Empty;
    }

    /// <summary>
    /// City clicks are disabled before the fade-out starts, here and in ShowBattleScene.
    /// </summary>
    public void ShowTitleScene()
    {
        DisableCities = true;
        GameUI.FadeOut("Title");
    }

    public void ShowBattleScene()
    {
        DisableCities = true;
        GameUI.FadeOut("Battle");
    }

    public void ToggleMusic(bool play)
    {
        _baseCtrl.ToggleAudio(play);
    }
}
