/*
 * One entry in the game-start kingdom picker, or a random-kingdom entry with fixed text when
 * Kingdom is null. While Selected is true, set by whatever owns the entries, Update colours the
 * text green and waves the flag. SelectKingdom restarts the wave and reports the kingdom, possibly
 * null, through OnSelected.
 */
using UnityEngine;
using Game.Data;
using UnityEngine.UI;
using Game.Logic;
using System.Linq;
using System;

public class KingdomController : MonoBehaviour {
    public Kingdom Kingdom;
    public bool Selected;
    public Action<Kingdom> OnSelected;

    private Sprite[] _flags;
    private Text[] _textNames;
    private Image _imgFlag;

    /// <summary>
    /// One past the largest kingdom id. The null entry uses it as its id, so its flag sits after
    /// those of all real kingdoms.
    /// </summary>
    private int maxKingdomId;

    private float _flagAnimationSpeed = 8;
    private float _flagAnimation = 0;
    private int _flagAnimationNum = 4;
    private int _flagKingdomNum;

    void Start() {
        _flags = AlleriaUnity.LoadAll<Sprite>("Scenario/KingdomFlags", true);
        _flagKingdomNum = _flags.Length / _flagAnimationNum;
        _textNames = GetComponentsInChildren<Text>();
        _imgFlag = transform.Find("imgFlag").GetComponent<Image>();
        maxKingdomId = Game.GameData.GetAllKingdoms().Max(k => k.Id) + 1;
        if (Kingdom != null) {
            transform.Find("txtName").GetComponent<Text>().text = Kingdom.Name;
            transform.Find("txtCityNum").GetComponent<Text>().text = "X " + Kingdom.GetCities().Length;
        }
        else {
            transform.Find("txtName").GetComponent<Text>().text = "随机势力";
            transform.Find("txtCityNum").GetComponent<Text>().text = "X 1";
        }
    }

    void Update() {
        foreach (var textName in _textNames) {
            textName.color = Selected ? Color.green : Color.white;
        }

        // Flags are indexed here by id minus one, so kingdom id 3 uses sprite 2 at frame 0.
        var flagIndex = (Kingdom == null ? maxKingdomId : Kingdom.Id) - 1;
        _imgFlag.sprite = Selected ? _flags[flagIndex + (int)_flagAnimation * _flagKingdomNum] : _flags[flagIndex];

        // The counter advances after drawing and wraps by modulo, so the cast frame stays within
        // 0..3.
        _flagAnimation = (_flagAnimation + _flagAnimationSpeed * Time.deltaTime) % _flagAnimationNum;
    }

    public void SelectKingdom() {
        _flagAnimation = 0;
        if (OnSelected != null)
            OnSelected(Kingdom);
    }
}
