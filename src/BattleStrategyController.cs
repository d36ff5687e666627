/*
 * The strategy list of the selected army: one button a strategy its general knows, with its cost.
 * A click makes it BattleStrategyLogic.CurrentStrategy and asks the field for the cast's target.
 */
using System.Linq;
using Game.Core;
using Game.Data;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class BattleStrategyController : MonoBehaviour
{
    private Transform _strategies;

    private void Awake()
    {
        _strategies = transform.Find("Strategies");
    }

    public void Show()
    {
        var army = BattleLogic.GetSelectedBattleArmy();
        foreach (Transform child in _strategies) child.gameObject.SetActive(false);
        foreach (var strategy in CoreMethod.Battle_GetStrategiesByGeneral(army.General))
        {
            var s = strategy;
            var item = _strategies.Find(s.ToString());
            item.gameObject.SetActive(true);
            item.GetComponent<Text>().text = string.Format("{0} {1}", s.GetDescription(), CoreMethod.Battle_GetStrategyCost(army, s));
            var button = item.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                BattleStrategyLogic.CurrentStrategy = s;
                Hide();
                BattleInstance.ShowStrategyRangeSelection();
            });
        }
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
