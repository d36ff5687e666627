/*
 * Lists the cities an army may retreat to: the cities next to the battle's city that are neutral
 * or held by the army's own kingdom. Each is a button under Cities; a click closes the list and
 * hands that city to the caller. With no such city the caller gets null at once.
 */
using System;
using System.Linq;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class BattleFleeCitySelectController : MonoBehaviour
{
    private Transform _cities;

    private void Awake()
    {
        _cities = transform.Find("Cities");
    }

    public void Show(BattleArmy army, Action<City> callback)
    {
        var kingdomId = army.Corps.FromCity.KingdomId;
        var cities = BattleLogic.Current.TargetCity.GetConnectedCities().Where(c => c.KingdomId == 0 || c.KingdomId == kingdomId).ToArray();
        if (cities.Length == 0)
        {
            callback(null);
            return;
        }
        foreach (Transform child in _cities) child.gameObject.SetActive(false);
        foreach (var city in cities)
        {
            var c = city;
            var btn = _cities.Find("City_" + c.Id);
            btn.gameObject.SetActive(true);
            btn.GetComponent<Text>().text = c.Name;
            var button = btn.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                Hide();
                callback(c);
            });
        }
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
