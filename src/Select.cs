/*
 * Builds the ruler-selection screen: it places every city on a scaled map, adds one button per
 * kingdom plus a final button for a custom ruler, and fills a detail panel whenever a button is
 * picked. Start must place the city markers before it builds the kingdom buttons, because the
 * first button is selected at once and filling the panel reads those markers. A null selected
 * kingdom stands for the custom ruler, whose stats come from the customized general. StartGame
 * hands the selection to the game logic and moves to the main scene.
 */
using Game;
using Game.Data;
using Game.Logic;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Select : MonoBehaviour
{
    /// <summary>
    /// Difficulty badge sprites: a kingdom with difficulty d shows entry d - 1, and the custom
    /// ruler shows entry 4, so at least five are needed.
    /// </summary>
    public Sprite[] Difficulty;

    // Game&Logic data.
    private GamePlay _gamePlay;
    private City[] _cities;

    // UI datas.
    private GameObject[] _cityImages;
    private const string CITY_PREFIX = "SmallCity";
    private Kingdom _selectedKingdom;
    private Sprite _randomHead;
    public Kingdom SelectedKingdom
    {
        get { return _selectedKingdom; }
        set { _selectedKingdom = value; }
    }
    private GameObject[] _kingdomButtons;

    void Awake()
    {
        // The custom-ruler button opens the sibling KingMake panel.
        transform.Find("CustomKing").GetComponent<Button>().onClick.AddListener(() =>
        {
            transform.parent.Find("KingMake").gameObject.SetActive(true);
        });
    }

    // Use this for initialization
    void Start()
    {
        // Start clears any custom ruler left from an earlier visit, so the custom-ruler entry
        // first shows the random placeholder.
        CustomGeneralLogic.ClearAll();
        _cities = GameData.GetAllCities();
        _gamePlay = GameData.GetGamePlay();
        _randomHead = AlleriaUnity.Load<Sprite>("Select/RandomHead");
        _showAllCities();
        _loadAllKingdomButtons();
        transform.Find("txtStartYear").GetComponent<Text>().text = _gamePlay.Year + "年";
        transform.Find("txtScenarioName").GetComponent<Text>().text = _gamePlay.ScenarioName + "(" + _gamePlay.Difficulty.GetDescription() + ")";
        GameUI.FadeIn();
    }

    private void _loadAllKingdomButtons()
    {
        var kingdoms = new List<Kingdom>(GameData.GetAllKingdoms());
        // The array is sized before the null entry is appended, so the extra slot holds the
        // custom-ruler button; 3 kingdoms give 4 buttons.
        _kingdomButtons = new GameObject[kingdoms.Count + 1];
        kingdoms.Add(null);
        var content = transform.Find("Kingdoms/Viewport/Content");
        for (var i = 0; i < kingdoms.Count; i++)
        {
            // Buttons stack 30 units apart from y = -10, so the fourth one (i = 3) sits at y =
            // -100.
            var btnObj = AlleriaUnity.Instantiate<GameObject>("Select/btnKingdomSelect", content, new Vector3(15, -10 - i * 30));
            var controller = btnObj.transform.GetComponent<KingdomController>();
            controller.Kingdom = kingdoms[i];
            controller.OnSelected = _selectKingdom;
            _kingdomButtons[i] = btnObj;
        }

        var contentRectTransform = content.GetComponent<RectTransform>();
        var sizeDelta = contentRectTransform.sizeDelta;
        // Count already includes the null entry, and one more row of space is added on top: 4
        // buttons give a content height of 150.
        sizeDelta.y = 30 * (kingdoms.Count + 1);
        contentRectTransform.sizeDelta = sizeDelta;
        // Selecting the first kingdom fills the panel at once, which reads the city markers, so
        // _showAllCities must already have run.
        _selectKingdom(kingdoms[0]);
    }

    private void _selectKingdom(Kingdom kingdom)
    {
        SelectedKingdom = kingdom;
        foreach (var gObj in _kingdomButtons)
        {
            var controller = gObj.transform.GetComponent<KingdomController>();
            // Only the button whose kingdom matches by reference is highlighted; when the custom
            // ruler is chosen, the null button is the one lit.
            controller.Selected = controller.Kingdom == SelectedKingdom;
        }
        _fillSelectedKingdom();
    }

    private void _showAllCities()
    {
        var mapMask = transform.Find("MapMask");
        var mapMaskSize = mapMask.GetComponent<RectTransform>().sizeDelta;
        _cityImages = new GameObject[_cities.Length];
        for (var i = 0; i < _cities.Length; i++)
        {
            var city = _cities[i];
            // Map positions use an 800 by 480 reference grid scaled to the mask size; a city at X
            // 400 on a 1600-wide mask lands at 800.
            var pos = new Vector2((city.MapPosition.X * mapMaskSize.x) / 800, (city.MapPosition.Y * mapMaskSize.y) / 480);
            var cityImageGameObj = AlleriaUnity.Instantiate<GameObject>("Select/imgCity", mapMask, pos);
            // The city id is put into the object name so that _fillSelectedKingdom can recover it
            // by parsing the suffix after the prefix.
            cityImageGameObj.name = CITY_PREFIX + city.Id;
            cityImageGameObj.transform.Find("txtName").GetComponent<Text>().text = city.Name;
            _cityImages[i] = cityImageGameObj;
        }
    }
    private void _fillSelectedKingdom()
    {
        if (SelectedKingdom != null)
        {
            var king = SelectedKingdom.GetKing();
            transform.Find("imgKingHead/Image").GetComponent<Image>().sprite = GameUI.GetGeneralImage(king);
            transform.Find("txtKingName").GetComponent<Text>().text = king.Name;
            transform.Find("txtKingForce").GetComponent<Text>().text = king.Force.ToString();
            transform.Find("txtKingIntelligence").GetComponent<Text>().text = king.Intelligence.ToString();
            transform.Find("txtKingMorality").GetComponent<Text>().text = king.Morality.ToString();
            transform.Find("txtCityNum").GetComponent<Text>().text = _selectedKingdom.GetCities().Length.ToString();
            transform.Find("txtGeneralNum").GetComponent<Text>().text = _selectedKingdom.GetGenerals().Length.ToString();
            transform.Find("imgDifficulty").GetComponent<Image>().sprite = Difficulty[_selectedKingdom.Difficulty - 1];

            foreach (var imgObj in _cityImages)
            {
                // Parses the id back from the name set in _showAllCities, e.g. "SmallCity12" gives
                // 12, then marks the city if the kingdom owns it.
                var cityId = Int16.Parse(imgObj.name.Substring(CITY_PREFIX.Length));
                var city = GameData.GetCityById(cityId);
                imgObj.transform.Find("imgSelect").gameObject.SetActive(_selectedKingdom.HasCity(city));
            }
            transform.Find("CustomKing").gameObject.SetActive(false);
            // Choosing a real kingdom hides the custom-ruler button and discards any customized
            // general.
            CustomGeneralLogic.ClearGeneral();
        }
        else
        {
            transform.Find("CustomKing").gameObject.SetActive(true);
            // With no customized general yet, placeholders are shown: a random head, "?" stats,
            // and the fixed start of one city and three generals.
            var general = CustomGeneralLogic.CustomizedGeneral;
            transform.Find("imgKingHead/Image").GetComponent<Image>().sprite = general == null ? _randomHead : GameUI.GetGeneralImage(general);
            transform.Find("txtKingName").GetComponent<Text>().text = general == null ? "随机武将" : general.Name;
            transform.Find("txtKingForce").GetComponent<Text>().text = general == null ? " ? " : general.Force.ToString();
            transform.Find("txtKingIntelligence").GetComponent<Text>().text = general == null ? " ? " : general.Intelligence.ToString();
            transform.Find("txtKingMorality").GetComponent<Text>().text = general == null ? " ? " : general.Morality.ToString();
            transform.Find("txtCityNum").GetComponent<Text>().text = "1";
            transform.Find("txtGeneralNum").GetComponent<Text>().text = "3";
            transform.Find("imgDifficulty").GetComponent<Image>().sprite = Difficulty[4];

            foreach (var imgObj in _cityImages)
            {
                imgObj.transform.Find("imgSelect").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Re-renders the panel from the current selection and custom general without changing which
    /// button is highlighted.
    /// </summary>
    public void RefreshKingdom()
    {
        _fillSelectedKingdom();
    }

    public void StartGame()
    {
        // Starts only while the game play has no player kingdom, so clicks after the first start
        // do nothing.
        if (_gamePlay.PlayerKingdom == null)
        {
            GamePlayLogic.NewGame(_gamePlay, SelectedKingdom);
            GameUI.FadeOut("Main");
        }
    }
    public void BackToTitle()
    {
        GameUI.FadeOut("Title");
    }
}
