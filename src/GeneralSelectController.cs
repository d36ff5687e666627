/*
 * Picks generals for a command or a battle. ShowForSelect filters the given generals with Filter,
 * orders them by OrderProperty (a General property; "Military" and "Manage" mean their scores, an
 * unknown name keeps the given order) and lists one toggle row per general under "List". Single
 * mode keeps one row on, the other modes up to maxSelect rows. Confirm hands the chosen generals to
 * the callback when at least minSelect are on; Cancel hands on an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class GeneralSelectController : MonoBehaviour
{
    public Vector2 ShowPosition = new Vector2(0f, 44f);

    public GeneralFilter Filter { get; set; }
    public string OrderProperty { get; set; }
    public bool OrderDesc { get; set; }

    private Transform _list;
    private Text _title;
    private General[] _generals;
    private Toggle[] _toggles;
    private Action<General[]> _callback;
    private GeneralSelectMode _mode;
    private int _maxSelect;
    private int _minSelect;

    void Awake()
    {
        _list = transform.Find("List");
        _title = transform.Find("Title").GetComponent<Text>();
        transform.Find("Confirm").GetComponent<Button>().onClick.AddListener(_confirm);
        transform.Find("Cancel").GetComponent<Button>().onClick.AddListener(() => _close(new General[0]));
        gameObject.SetActive(false);
    }

    public void ShowForSelect(General[] generals, Action<General[]> callback, GeneralSelectMode mode, int maxSelect = 1, int minSelect = 0)
    {
        _callback = callback;
        _mode = mode;
        _maxSelect = mode == GeneralSelectMode.Single ? 1 : maxSelect;
        _minSelect = minSelect;
        _generals = _order(GeneralLogic.FilterGenerals(generals, Filter)).ToArray();

        foreach (Transform row in _list)
        {
            row.gameObject.SetActive(false);
        }

        _toggles = new Toggle[_generals.Length];
        for (int i = 0; i < _generals.Length; i++)
        {
            var general = _generals[i];
            var row = _list.Find("General" + i);
            row.gameObject.SetActive(true);
            row.GetComponent<Text>().text = string.Format("{0} Lv{1} 武:{2} 智:{3} 德:{4} 忠:{5} 兵:{6} 体:{7}",
                general.Name, general.Level, general.Force, general.Intelligence, general.Morality,
                general.Loyal, general.Army, general.CurrentStamina);
            var toggle = row.GetComponent<Toggle>();
            toggle.onValueChanged.RemoveAllListeners();
            toggle.isOn = false;
            var index = i;
            toggle.onValueChanged.AddListener((on) => _toggle(index, on));
            _toggles[i] = toggle;
        }

        _updateTitle();
        GameUI.MoveIn(gameObject, ShowPosition, Vector2.down);
    }

    private IEnumerable<General> _order(IEnumerable<General> generals)
    {
        var name = OrderProperty == "Military" ? "MilitaryScore" : OrderProperty == "Manage" ? "ManageScore" : OrderProperty;
        var property = string.IsNullOrEmpty(name) ? null : typeof(General).GetProperty(name);
        if (property == null)
        {
            return generals;
        }

        return OrderDesc ? generals.OrderByDescending(g => property.GetValue(g, null)) : generals.OrderBy(g => property.GetValue(g, null));
    }

    private void _toggle(int index, bool on)
    {
        if (on)
        {
            // Single mode moves the choice; the other modes refuse a row past the maximum.
            for (int i = 0; i < _toggles.Length && _mode == GeneralSelectMode.Single; i++)
            {
                if (i != index && _toggles[i].isOn)
                {
                    _toggles[i].isOn = false;
                }
            }

            if (_selected().Length > _maxSelect)
            {
                _toggles[index].isOn = false;
            }
        }

        _updateTitle();
    }

    private General[] _selected()
    {
        return _generals.Where((g, i) => _toggles[i].isOn).ToArray();
    }

    private void _updateTitle()
    {
        _title.text = string.Format("请选择武将 ({0}/{1})", _selected().Length, _maxSelect);
    }

    private void _confirm()
    {
        var selected = _selected();
        if (selected.Length < _minSelect)
        {
            _title.text = string.Format("请至少选择{0}名武将", _minSelect);
            return;
        }

        _close(selected);
    }

    private void _close(General[] selected)
    {
        // Hidden at once, so a callback that opens the picker again finds it closed.
        gameObject.SetActive(false);
        if (_callback != null)
        {
            _callback(selected);
        }
    }
}
