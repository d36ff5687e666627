/*
 * Lists every city in one row each under "List": owner, leader, generals, population, gold, food,
 * treasure, rule and soldiers. Close destroys the panel.
 */
using System.Linq;
using Game;
using Game.Data;
using UnityEngine;
using UnityEngine.UI;

public class AllCities : MonoBehaviour
{
    private Transform _list;

    void Awake()
    {
        // Show looks up every row under this child, so it depends on Awake having run first.
        _list = transform.Find("List");
        // Close destroys the whole panel object instead of hiding it, so this instance cannot be
        // shown again.
        transform.Find("Close").GetComponent<Button>().onClick.AddListener(() => DestroyObject(gameObject));
    }

    public void Show()
    {
        GameUI.MoveIn(gameObject, Vector2.zero, Vector2.down);
        var cities = GameData.GetAllCities();
        for (int i = 0; i < cities.Length; i++)
        {
            var city = cities[i];
            var kingdom = city.GetKingdom();
            var leader = city.GetLeader();
            var generals = city.GetGenerals();
            // Each city needs a child named City plus its id; for example, city 5 writes to
            // List/City5. If that child is missing, Find returns null and the line throws. The
            // soldier count is the sum of Army over the city's generals. A missing kingdom or
            // leader shows as --.
            _list.Find("City" + city.Id).GetComponent<Text>().text = string.Format(
                "{0} 势力:{1} 太守:{2} 武将:{3} 人口:{4} 金:{5} 米:{6} 宝:{7} 民忠:{8} 兵:{9}",
                city.Name, kingdom != null ? kingdom.Name : "--", leader != null ? leader.Name : "--", generals.Length,
                city.Population, city.Gold, city.Food, city.Treasure, city.Rule, generals.Sum(g => g.Army));
        }
    }
}
