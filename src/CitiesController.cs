/*
 * The cities of the map scene: Awake places one marker (a "Main/City" prefab with a
 * CityController) per city, at the city's map position on the 800 by 480 grid scaled to this
 * panel. A click on a marker goes to the domination panel while it waits for a target city (only
 * selectable markers count), else it selects the city in Main unless a command is under way;
 * clicks are ignored while Main disables cities.
 */
using System.Collections.Generic;
using Game;
using Game.Data;
using UnityEngine;
using UnityEngine.UI;

public class CitiesController : MonoBehaviour
{
    private const string CITY_PREFIX = "City";

    private Dictionary<short, CityController> _cityControllers;
    private Main _main;

    void Awake()
    {
        _main = GetComponentInParent<Main>();
        _cityControllers = new Dictionary<short, CityController>();
        var size = GetComponent<RectTransform>().sizeDelta;
        foreach (var city in GameData.GetAllCities())
        {
            var pos = new Vector2((city.MapPosition.X * size.x) / 800, (city.MapPosition.Y * size.y) / 480);
            var cityObj = AlleriaUnity.Instantiate<GameObject>("Main/City", transform, pos, true);
            cityObj.name = CITY_PREFIX + city.Id;
            var controller = cityObj.GetComponent<CityController>();
            controller.City = city;
            var selectCity = city;
            cityObj.GetComponent<Button>().onClick.AddListener(() => _clickCity(selectCity));
            _cityControllers[city.Id] = controller;
        }
    }

    public CityController GetCityControllerByData(City city)
    {
        return _cityControllers[city.Id];
    }

    /// <summary>
    /// 设置可选择的城市, null 为全部不可选
    /// </summary>
    public void SetSelectableCities(ICollection<City> cities)
    {
        foreach (var controller in _cityControllers.Values)
        {
            controller.IsSelectable = cities != null && cities.Contains(controller.City);
        }
    }

    private void _clickCity(City city)
    {
        if (_main.DisableCities)
        {
            return;
        }

        // While a command is being given, only a city that its step asks for is taken.
        var domination = transform.parent.GetComponentInChildren<DominationController>(true);
        if (domination.SelectingCity)
        {
            if (GetCityControllerByData(city).IsSelectable)
            {
                domination.SelectTargetCity(city);
            }
        }
        else if (domination.TargetCommand == null)
        {
            _main.SelectCity(city);
        }
    }
}
