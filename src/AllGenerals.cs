/*
 * Shows every general whose IsAdvanced flag is false in a table of twelve rows per page, each row
 * cloned from a hidden template row and opening that general's detail panel on click. Show loads
 * and filters the generals, Sort picks the ordering key and direction, and both then rebuild the
 * first page. The paging buttons only move _pageIndex and call AddGenerals, which destroys the
 * active rows and builds the current slice. All these steps share the filtered list, the ordered
 * view, the page count and the template layout captured in Awake, so Awake must run before any of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Game;
using Game.Data;
using Game.Logic;
/// <summary>
/// Class <c>AllGenerals</c> A for All Generals
/// </summary>
public class AllGenerals : MonoBehaviour
{
    public AllGenerals() { }

    /// <summary>
    /// _generals is the filtered source from Show; _displayGenerals is the same set in the chosen
    /// order. Both are deferred LINQ queries, so each Count or Skip runs them again.
    /// </summary>
    private IEnumerable<General> _generals;
    private IEnumerable<General> _displayGenerals;

    private const int PAGE_SIZE = 12;
    private int _pageIndex;
    /// <summary>
    /// Number of pages, set only in Show; zero when no general passes the filter.
    /// </summary>
    private int _maxPage;

    private Button _prev;
    private Button _next;
    private Button _first;
    private Button _last;
    private Button _confirm;
    private Text _page;

    private Transform _list;
    private Transform _template;
    private Vector2 _topPoint;
    private Vector2 _itemSize;

    /// <summary>
    /// Current sort key and direction, starting with Score in descending order; they stay as they
    /// are when the panel is shown again.
    /// </summary>
    private string OrderProperty = "Score";
    private bool OrderDesc = true;

    private void Awake()
    {
        // find the buttons
        _prev = transform.Find("Prev").GetComponent<Button>();
        _next = transform.Find("Next").GetComponent<Button>();
        _first = transform.Find("First").GetComponent<Button>();
        _last = transform.Find("Last").GetComponent<Button>();
        _confirm = transform.Find("Confirm").GetComponent<Button>();

        _page = transform.Find("Page").GetComponent<Text>();

        // register the buttons
        _prev.onClick.AddListener(PrevPage);
        _next.onClick.AddListener(NextPage);
        _first.onClick.AddListener(FirstPage);
        _last.onClick.AddListener(LastPage);
        _confirm.onClick.AddListener(confirmSelect);

        // The template keeps its position and size as the layout for row 0 and the row height, and
        // is hidden so that _clearAllButtons, which removes only active children, never destroys
        // it.
        _list = transform.Find("List");
        _template = _list.Find("General");
        _topPoint = _template.localPosition;
        _itemSize = _template.GetComponent<RectTransform>().sizeDelta;

        _template.gameObject.SetActive(false);
    }

    public void Show()
    {

        GameUI.MoveIn(gameObject, Vector2.zero, Vector2.down);
        _generals = GameData.GetAllGenerals().Where((g) => !g.IsAdvanced);

        _orderGenerals();

        // Rounds up the division: 25 generals give 25 / 12 = 2 plus 1 for the remainder, so 3
        // pages; 24 give exactly 2.
        _maxPage = _displayGenerals.Count() / PAGE_SIZE + (_displayGenerals.Count() % PAGE_SIZE > 0 ? 1 : 0);
        _pageIndex = 0;

        AddGenerals();
    }

    public void Sort(string property)
    {
        // Choosing the current key again flips the direction; a new key always starts descending.
        // A key that _orderGenerals does not know leaves the generals in source order.
        if (OrderProperty == property)
        {
            OrderDesc = !OrderDesc;

        }
        else
        {
            OrderDesc = true;
            OrderProperty = property;
        }
        _orderGenerals();
        _pageIndex = 0;
        AddGenerals();
    }

    private void AddGenerals()
    {
        _clearAllButtons();
        // The page is read from the ordered view, so page 2 (index 1) takes items 12 to 23; the
        // last page may have fewer than twelve.
        var generals = _displayGenerals.Skip(_pageIndex * PAGE_SIZE).Take(PAGE_SIZE).ToArray();

        for (int i = 0; i < generals.Length; i++)
        {
            var general = generals[i];
            var city = general.GetCity();
            var kingdom = general.GetKingdom();

            var instance = Instantiate(_template, _list);
            // Rows stack down from the template by one row height each: row 3 sits 3 heights below
            // row 0.
            instance.localPosition = new Vector2(_topPoint.x, _topPoint.y - _itemSize.y * i);
            instance.gameObject.SetActive(true);

            instance.Find("Face").GetComponent<Image>().sprite = GameUI.GetGeneralImage(general);
            instance.Find("Name").GetComponent<Text>().text = "<color=lime>" + general.Name + "</color>";
            // The form column shows only the first character of the form's description.
            instance.Find("Form/Text").GetComponent<Text>().text = general.Form.GetDescription().Substring(0, 1);
            instance.Find("Level").GetComponent<Text>().text = general.Level.ToString();
            instance.Find("Stamina").GetComponent<Text>().text = GameUI.FormatProperty(general.Stamina);
            instance.Find("Force").GetComponent<Text>().text = GameUI.FormatProperty(general.Force);
            instance.Find("Intelligence").GetComponent<Text>().text = GameUI.FormatProperty(general.Intelligence);
            instance.Find("Morality").GetComponent<Text>().text = GameUI.FormatProperty(general.Morality);
            // A loyalty of exactly 100 shows as "--" instead of a number.
            instance.Find("Loyal").GetComponent<Text>().text = (general.Loyal == 100 ? "--" : GameUI.FormatProperty(general.Loyal));
            instance.Find("Activity").GetComponent<Text>().text = general.Activity.ToString();
            instance.Find("ArmyType").GetComponent<Text>().text = general.ArmyType.GetDescription();
            instance.Find("Weapon").GetComponent<Image>().sprite = GameUI.GetEquipmentImage(general.GetWeapon());
            instance.Find("Armor").GetComponent<Image>().sprite = GameUI.GetEquipmentImage(general.GetArmor());
            instance.Find("Status").GetComponent<Text>().text = general.Status.GetDescription();
            // The city is shown only for generals who are not dead or dismissed and have a city;
            // any other case shows "--".
            instance.Find("City").GetComponent<Text>().text = (general.Status != GeneralStatus.Dead && general.Status != GeneralStatus.Dismissed && city != null ? city.Name : "--");
            // Employed generals with a kingdom show the kingdom's name, available ones show their
            // start year with a year suffix, and all others show "--".
            instance.Find("Kingdom").GetComponent<Text>().text = (general.Status == GeneralStatus.Employed && kingdom != null ? kingdom.Name : general.Status == GeneralStatus.Available ? general.StartYear.ToString() + "年" : "--");

            var skills = general.Skills;
            // There are two skill slots; a slot with no matching skill is left blank.
            for (int j = 0; j < 2; j++)
            {
                instance.Find("Skill" + j + "/Text").GetComponent<Text>().text = (skills.Length > j ? skills[j].Name : string.Empty);
            }

            instance.GetComponent<Button>().onClick.AddListener(() =>
            {
                GameUI.ShowGeneralPanel(new General[] { general }, null);
            });
        }

        // With zero pages both forward buttons are disabled, since 0 is not below -1, and the
        // label reads "1 / 0".
        _prev.interactable = _pageIndex > 0;
        _next.interactable = _pageIndex < _maxPage - 1;
        _first.interactable = _pageIndex > 0;
        _last.interactable = _pageIndex < _maxPage - 1;
        _page.text = string.Format("{0} / {1}", _pageIndex + 1, _maxPage);
    }

    private void PrevPage()
    {
        // The clamp keeps the index from going below zero; going past the last page is prevented
        // by AddGenerals disabling _next there.
        _pageIndex = GameMath.Clamp(_pageIndex - 1, 0, _maxPage);
        AddGenerals();
    }
    private void NextPage()
    {
        _pageIndex = GameMath.Clamp(_pageIndex + 1, 0, _maxPage);
        AddGenerals();
    }

    private void FirstPage()
    {
        _pageIndex = 0;
        AddGenerals();
    }

    private void LastPage()
    {
        _pageIndex = _maxPage - 1;
        AddGenerals();
    }

    private void confirmSelect()
    {
        // Confirm closes the panel by destroying its whole game object.
        DestroyObject(gameObject);
    }

    private void _clearAllButtons()
    {
        foreach (Transform tran in _list)
        {
            if (tran.gameObject.activeSelf)
            {
                DestroyObject(tran.gameObject);
            }
        }
    }

    private void _orderGenerals()
    {
        // Every branch sorts the filtered source, not the previous ordering; if no key matches,
        // the source order is used.
        _displayGenerals = _generals;
        if (OrderProperty == "Force")
        {
            if (OrderDesc)
            {
                // Force sorts on the sum of Force and Stamina, so Force 80 with Stamina 70 ranks
                // as 150.
                _displayGenerals = _generals.OrderByDescending((g) => g.Force + g.Stamina);
            }
            else
            {
                _displayGenerals = _generals.OrderBy((g) => g.Force + g.Stamina);
            }
        }
        if (OrderProperty == "Intelligence")
        {
            if (OrderDesc)
            {
                _displayGenerals = _generals.OrderByDescending((g) => g.Intelligence);
            }
            else
            {
                _displayGenerals = _generals.OrderBy((g) => g.Intelligence);
            }
        }
        if (OrderProperty == "Morality")
        {
            if (OrderDesc)
            {
                _displayGenerals = _generals.OrderByDescending((g) => g.Morality);
            }
            else
            {
                _displayGenerals = _generals.OrderBy((g) => g.Morality);
            }
        }
        if (OrderProperty == "Manage")
        {
            if (OrderDesc)
            {
                _displayGenerals = _generals.OrderByDescending((g) => g.ManageScore);
            }
            else
            {
                _displayGenerals = _generals.OrderBy((g) => g.ManageScore);
            }
        }
        if (OrderProperty == "Score")
        {
            if (OrderDesc)
            {
                _displayGenerals = _generals.OrderByDescending((g) => g.Score);
            }
            else
            {
                _displayGenerals = _generals.OrderBy((g) => g.Score);
            }
        }
        if (OrderProperty == "Military")
        {
            if (OrderDesc)
            {
                _displayGenerals = _generals.OrderByDescending((g) => g.MilitaryScore);
            }
            else
            {
                _displayGenerals = _generals.OrderBy((g) => g.MilitaryScore);
            }
        }
    }

}
