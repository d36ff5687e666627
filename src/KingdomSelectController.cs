/*
 * Lists every active kingdom as a button in a scrolling panel so the player can pick a diplomacy
 * target, and hands the pick to the parent DominationController. ShowForDiplomacy slides the panel
 * in, rebuilds the buttons from scratch and sizes the scroll content. Each button's name carries
 * its kingdom id, which _selectKingdom parses back on click. Hide destroys the buttons before
 * sliding out, so the two calls bracket each use of the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Game.Data;
using Game.Logic;

public class KingdomSelectController : MonoBehaviour {
    public Vector2 ShowPosition = new Vector2(0, 10);

    private DominationController _domination;
    /// <summary>
    /// Buttons built by the last ShowForDiplomacy, kept so the next show or Hide can destroy them;
    /// null until the first show.
    /// </summary>
    private GameObject[] _kingdomButtons;
    private Sprite[] _flags;
    private Transform _content;

    /// <summary>
    /// Button names are this prefix followed by the kingdom id, and _selectKingdom reads the id
    /// back from that suffix.
    /// </summary>
    private const string KINGDOM_PREFIX = "kingdom";

    void Awake() {
        _content = transform.Find("ListView/Viewport/Content");
        _domination = GetComponentInParent<DominationController>();
    }

    public void ShowForDiplomacy() {
        GameUI.MoveIn(gameObject, ShowPosition, Vector2.down);
        // Clears the buttons from any previous showing so that reopening the panel doesn't stack
        // duplicates.
        _destroyKingdomButtons();
        var gamePlay = Game.GameData.GetGamePlay();
        _flags = AlleriaUnity.LoadAll<Sprite>("Scenario/KingdomFlags", false);
        var kingdoms = Game.GameData.GetAllActiveKingdoms();
        var playerKingdom = gamePlay.PlayerKingdom;
        _kingdomButtons = new GameObject[kingdoms.Length];
        for (var i = 0; i < kingdoms.Length; i++) {
            var kingdom = kingdoms[i];
            // Rows stack 32 units apart from y -10, so the third kingdom (i = 2) sits at y -74.
            var btnKingdom = AlleriaUnity.Instantiate<GameObject>("Main/btnKingdomSelect", _content,
                new Vector2(80, -10 - i * 32));
            btnKingdom.name = KINGDOM_PREFIX + kingdom.Id;
            btnKingdom.transform.Find("imgFlag").GetComponent<Image>().sprite = _flags[kingdom.FlagIndex];
            btnKingdom.transform.Find("txtName").GetComponent<Text>().text = kingdom.Name;
            btnKingdom.transform.Find("txtCityNum").GetComponent<Text>().text = "x " + kingdom.GetCities().Length;
            btnKingdom.transform.Find("txtGeneralNum").GetComponent<Text>().text = "x " + kingdom.GetGenerals().Length;

            // First diplomacy entry the player's kingdom holds toward this kingdom, or null when
            // there is none.
            var diplomacy = playerKingdom.Diplomacies.Where(d => d.TargetKingdomId == kingdom.Id).FirstOrDefault();
            btnKingdom.transform.Find("txtAlliance").GetComponent<Text>().text = "同盟 " + (diplomacy == null ? "--" : diplomacy.LeftMonths + "个月");
            // Only kingdoms other than the player's own with no existing diplomacy entry can be
            // clicked.
            btnKingdom.GetComponent<Button>().interactable = (kingdom != playerKingdom && diplomacy == null);
            btnKingdom.GetComponent<Button>().onClick.AddListener(_selectKingdom);
            _kingdomButtons[i] = btnKingdom;
        }

        var contentSize = _content.GetComponent<RectTransform>().sizeDelta;
        // The height leaves room for one extra 32-unit row, so five kingdoms give 192.
        contentSize.y = (kingdoms.Length + 1) * 32;
        _content.GetComponent<RectTransform>().sizeDelta = contentSize;
    }

    private void _selectKingdom() {
        // The clicked button comes from the event system's current selection rather than a
        // per-button capture, so its name must keep the prefix-plus-id form or short.Parse throws.
        var selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        var targetId = short.Parse(selected.name.Substring(KINGDOM_PREFIX.Length));
        _domination.TargetCommand.TargetKingdom = Game.GameData.GetKingdomById(targetId);
        _domination.NextStep(1);
    }

    public void Hide() {
        _destroyKingdomButtons();
        GameUI.MoveOut(gameObject, Vector2.up);
    }

    private void _destroyKingdomButtons() {
        if (_kingdomButtons != null)
            foreach (var btn in _kingdomButtons)
                DestroyObject(btn);
    }
}
