/*
 * Shows every map message: plain announcements, game events, a kingdom's strategy banner, and the
 * confirm, processing and result stages of a player command. Each Show method sets _needClick,
 * _showingResult and _nextAction, then _show opens the panel and highlights the cities gathered in
 * _eventCities. _endMessage later runs _nextAction once, which is how Main chains its event
 * playback. Messages end by timer, by sound length or click, or by a click after the text
 * finishes; the OK button instead goes through _nextStep.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ResultController : MonoBehaviour
{
    private Transform _imgMessage;
    private Transform _imgResult;
    private Transform _imgClick;

    private Transform _btnOK;
    private Transform _btnCancel;

    private Main _main;
    private AudioClip _sound;

    /// <summary>
    /// When true, the text-finished callback moves the message to WaitClick, and a mouse click then
    /// ends it.
    /// </summary>
    private bool _needClick;
    private Command _currentCommand;
    /// <summary>
    /// Stage of the current message; End turns _endMessage into a no-op, so a timer and a click
    /// cannot both run _nextAction.
    /// </summary>
    private ResultStatus _showingResult;

    private DominationController _domination;
    private MessageController _message;
    private CitiesController _cities;
    /// <summary>
    /// Continuation run once by _endMessage; null for kingdom banners, whose callback goes to the
    /// message controller instead.
    /// </summary>
    private Action _nextAction;

    public bool Showing
    {
        get { return gameObject.activeSelf; }
    }

    /// <summary>
    /// Length of the command sound and the time elapsed since it began, used only in the
    /// ShowingWaitClick stage.
    /// </summary>
    private float _waitTime;
    private float _waitTimer;

    public void Awake()
    {
        _imgMessage = transform.Find("imgMessage");
        _message = _imgMessage.GetComponentInChildren<MessageController>();
        _imgResult = transform.Find("imgResult");
        _imgClick = transform.Find("imgClick");
        _btnOK = transform.Find("btnOK");
        _btnCancel = transform.Find("btnCancel");
        _main = transform.GetComponentInParent<Main>();
        _cities = transform.parent.GetComponentInChildren<CitiesController>();
        // OK always leads to _nextStep; the cancel listener is replaced for each command in
        // ShowCommandConfirm.
        _btnOK.GetComponent<Button>().onClick.AddListener(_nextStep);
        _domination = transform.parent.GetComponentInChildren<DominationController>();

        _imgResult.gameObject.SetActive(false);
        _btnOK.gameObject.SetActive(false);
        _btnCancel.gameObject.SetActive(false);
        _imgClick.gameObject.SetActive(false);

        _eventCities = new List<City>();
    }

    /// <summary>
    /// A click ends a WaitClick message only after the text has finished. A processing message ends
    /// once its sound length passes, or on a click after 0.6 seconds; e.g. a 2.5 second sound ends
    /// at 2.5 seconds unless clicked from 0.6 on.
    /// </summary>
    private void Update()
    {
        if (Input.GetMouseButtonDown(0) && _needClick && _showingResult == ResultStatus.WaitClick &&
            !_message.Showing)
        {
            _endMessage();
        }

        if (_showingResult == ResultStatus.ShowingWaitClick)
        {
            _waitTimer += Time.deltaTime;
            if (_waitTimer > _waitTime || (Input.GetMouseButtonDown(0) && _waitTimer > 0.6f))
            {
                _endMessage();
            }
        }
    }

    /// <summary>
    /// Restores the help bar, clears city highlights (which empties _eventCities) and deactivates
    /// this panel.
    /// </summary>
    public void Hide()
    {
        _main.ToggleHelp(true);
        HighlightCity(false);
        AlleriaUnity.SetActiveWithChildren(gameObject, false);
    }

    /// <summary>
    /// Generic announcement using the people image; it waits for a click after the text, then runs
    /// nextAction.
    /// </summary>
    public void ShowMessage(string message, Action nextAction)
    {
        _needClick = true;
        _showingResult = ResultStatus.Showing;
        _nextAction = nextAction;
        _imgMessage.Find("imgGeneralFace").GetComponent<Image>().sprite = GameUI.GetPeopleImage();
        _imgMessage.Find("txtGeneralName").GetComponent<Text>().text = "各地民众";


        _show();
        _startShowMessage(message);
    }

    /// <summary>
    /// Cities highlighted while a message shows; the Show methods fill it before _show, and it is
    /// cleared whenever highlighting is turned off.
    /// </summary>
    private List<City> _eventCities;

    /// <summary>
    /// Ends on a timer, not a click. The reporter's face is shown unless a battle is attached, in
    /// which case the attacking corps leader's face is used and the battle's target city joins the
    /// highlighted cities.
    /// </summary>
    public void ShowEventMessage(GameEvent eve, Action nextAction)
    {
        _needClick = false;
        _nextAction = nextAction;
        _showingResult = ResultStatus.Showing;
        var general = eve.Reporter;

        if (eve.RelatedBattle != null)
        {
            var battle = eve.RelatedBattle;
            general = battle.AttackCorps.Leader.General.Data;
            _eventCities.Add(eve.RelatedBattle.TargetCity);
        }

        _eventCities.AddRange(eve.RelatedCities);

        var generalImage = general != null ? GameUI.GetGeneralImage(general) : GameUI.GetPeopleImage();
        _imgMessage.Find("imgGeneralFace").GetComponent<Image>().sprite = generalImage;
        _imgMessage.Find("txtGeneralName").GetComponent<Text>().text = eve.Name;

        _show();
        _startShowMessage(eve.Description);
        GameUI.ScaleIn(_imgResult.gameObject);
        // Event image and sound files are looked up by the event type's numeric value.
        if (eve.ShowImage)
        {
            var sprite = AlleriaUnity.Load<Sprite>("Main/Event/image" + (int) eve.Type, true);
            _imgResult.GetComponent<Image>().sprite = sprite;
        }

        // With sound, the wait is the shorter of WaitTime and the clip; e.g. WaitTime 5 with a 3.2
        // second clip ends after 3.2 seconds. Music is paused here and restored in _endMessage.
        var time = eve.WaitTime;
        if (eve.PlaySound)
        {
            _main.ToggleMusic(false);
            _sound = AlleriaUnity.Load<AudioClip>("Main/Event/sound" + (int) eve.Type, true);
            time = Mathf.Min(time, _sound.length);
            AlleriaUnity.PlaySound(gameObject, _sound, 0.6f);
        }

        Invoke("_endMessage", time);
    }

    /// <summary>
    /// The callback is handed to the message controller and _nextAction is cleared, so _endMessage
    /// adds no further step for this banner.
    /// </summary>
    public void ShowKingdomMessage(Kingdom kingdom, Action callback)
    {
        _needClick = false;
        _showingResult = ResultStatus.Showing;
        _nextAction = null;
        var king = kingdom.GetKing();
        _imgMessage.Find("imgGeneralFace").GetComponent<Image>().sprite = GameUI.GetGeneralImage(king);
        _imgMessage.Find("txtGeneralName").GetComponent<Text>().text = king.Name;


        _show();
        _message.ShowMessage(GameUI.Success(kingdom.Name) + "战略中!", callback, 0, 0, false);
    }

    /// <summary>
    /// First stage of a command: the acting and target cities are highlighted, and either OK
    /// (_nextStep) or the given cancel action decides what follows.
    /// </summary>
    public void ShowCommandConfirm(Command command, UnityAction cancel)
    {
        _needClick = false;
        _currentCommand = command;
        _nextAction = _nextStep;
        _showingResult = ResultStatus.Showing;
        var general = command.CurrentGeneral;
        _eventCities.Add(command.CurrentCity);
        _eventCities.Add(command.TargetCity);
        _btnCancel.GetComponent<Button>().onClick.RemoveAllListeners();
        _btnCancel.GetComponent<Button>().onClick.AddListener(cancel);

        _imgMessage.Find("imgGeneralFace").GetComponent<Image>().sprite = GameUI.GetGeneralImage(general);
        _imgMessage.Find("txtGeneralName").GetComponent<Text>().text = general.Name;

        _startShowMessage(command.Description);

        _show();
        _btnOK.gameObject.SetActive(true);
        _btnCancel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Middle stage: shows an image and plays a sound looked up under the order's Id and its
    /// ParentID, then waits for the sound's length or a click. No text is shown.
    /// </summary>
    public void ShowCommandProcessing(Command command)
    {
        _needClick = false;
        _currentCommand = command;
        _nextAction = _nextStep;
        _show();
        _main.ToggleMusic(false);
        GameUI.ScaleIn(_imgResult.gameObject);
        var sprite = AlleriaUnity.LoadAny<Sprite>(
            true,
            "Main/Result/image" + _currentCommand.Order.Id,
            "Main/Result/image" + _currentCommand.Order.ParentID);

        _imgResult.GetComponent<Image>().sprite = sprite;
        _sound = AlleriaUnity.LoadAny<AudioClip>(
            true,
            "Main/Result/sound" + _currentCommand.Order.Id,
            "Main/Result/sound" + _currentCommand.Order.ParentID);

        AlleriaUnity.PlaySound(gameObject, _sound, 0.6f);
        _waitTime = _sound.length;
        _waitTimer = 0;
        _showingResult = ResultStatus.ShowingWaitClick;
    }

    /// <summary>
    /// Final stage: shows the result text; after a click, _nextStep runs.
    /// </summary>
    public void ShowCommandResult(Command command)
    {
        _needClick = true;
        _currentCommand = command;
        _showingResult = ResultStatus.Showing;
        _nextAction = _nextStep;

        _imgMessage.Find("imgGeneralFace").GetComponent<Image>().sprite =
            GameUI.GetGeneralImage(_currentCommand.CurrentGeneral);
        _imgMessage.Find("txtGeneralName").GetComponent<Text>().text = _currentCommand.CurrentGeneral.Name;


        _show();
        _startShowMessage(command.ResultDescription);
    }

    /// <summary>
    /// Common reset: only the message box stays visible, buttons and image stay hidden until a
    /// caller turns them on, the help bar is hidden, and the collected cities are highlighted.
    /// </summary>
    private void _show()
    {
        gameObject.SetActive(true);
        _btnOK.gameObject.SetActive(false);
        _btnCancel.gameObject.SetActive(false);
        _imgResult.gameObject.SetActive(false);
        _imgMessage.gameObject.SetActive(true);
        _imgClick.gameObject.SetActive(false);
        _main.ToggleHelp(false);
        HighlightCity(true);
    }

    /// <summary>
    /// Runs the continuation at most once per message, restores music and clears highlights.
    /// </summary>
    private void _endMessage()
    {
        if (_showingResult == ResultStatus.End)
        {
            return;
        }

        _showingResult = ResultStatus.End;
        _main.ToggleMusic(true);
        HighlightCity(false);
        if (_nextAction != null)
        {
            _nextAction();
        }
    }

    /// <summary>
    /// Text-finished callback for click messages: switches to WaitClick, resumes music and shows
    /// the click hint; it does nothing if the message already ended.
    /// </summary>
    private void _waitMessage()
    {
        if (_showingResult == ResultStatus.Showing)
        {
            _needClick = true;
            _showingResult = ResultStatus.WaitClick;
            _main.ToggleMusic(true);
            _imgClick.gameObject.SetActive(true);
            _imgClick.GetComponent<Animation>().Show();
        }
    }

    /// <summary>
    /// Closes the panel, then returns to Main.PlayMyTurn when the command is completed, or
    /// otherwise lets the domination panel advance one step.
    /// </summary>
    private void _nextStep()
    {
        Hide();
        if (_currentCommand.Completed)
        {
            _main.PlayMyTurn();
        }
        else
        {
            _main.UpdateHeader();
            _domination.NextStep(1);
        }
    }

    private void _startShowMessage(string message)
    {
        // Text counted at 50 or fewer uses size 18 and longer text size 16; e.g. a count of 60
        // gives 16.
        var fontSize = GameUI.CountText(message) <= 50 ? 18 : 16;
        _imgMessage.Find("txtMessage").GetComponent<Text>().fontSize = fontSize;

        if (_needClick)
        {
            _message.ShowMessage(message, _waitMessage, 0, 0, false);
        }
        else
        {
            _message.ShowMessage(message, null, 0, 0, false);
        }
    }

    private void HighlightCity(bool highlight)
    {
        foreach (var city in _eventCities)
        {
            // Null entries are skipped.
            if (city == null)
            {
                continue;
            }

            var ctrl = _cities.GetCityControllerByData(city);
            ctrl.IsTarget = highlight;
        }

        if (!highlight)
        {
            _eventCities.Clear();
        }
    }

    /// <summary>
    /// Message stages; ShowingWaitClick is used only for command processing.
    /// </summary>
    private enum ResultStatus
    {
        End = 0,
        Showing = 1,
        WaitClick = 2,
        ShowingWaitClick = 3
    }
}
