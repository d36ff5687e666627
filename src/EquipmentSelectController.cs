/*
 * Equipment shop: lists the equipment of one gain method and type as buttons under "List", with
 * price, and the general's current weapon and armour in "General". A click hands the chosen
 * equipment's id to SelectEquipment; the opener hides the panel. Rows the paying city can't
 * afford are disabled.
 */
using System;
using Game;
using Game.Data;
using UnityEngine;
using UnityEngine.UI;

public class EquipmentSelectController : MonoBehaviour
{
    public Vector2 ShowPosition = new Vector2(0f, 44f);

    /// <summary>
    /// Receives the id of the chosen equipment.
    /// </summary>
    public Action<short> SelectEquipment { get; set; }

    private Transform _list;

    void Awake()
    {
        _list = transform.Find("List");
        transform.Find("Close").GetComponent<Button>().onClick.AddListener(Hide);
        gameObject.SetActive(false);
    }

    public void Show(EquipmentGainMethod method, EquipmentType type, City city, General general)
    {
        var equipments = GameData.GetEquipmentsByType(method, type);
        transform.Find("General").GetComponent<Text>().text = string.Format("{0} 武器:{1} 防具:{2}",
            general.Name, general.GetWeapon().Name, general.GetArmor().Name);
        foreach (Transform row in _list)
        {
            row.gameObject.SetActive(false);
        }

        for (int i = 0; i < equipments.Length; i++)
        {
            var equipment = equipments[i];
            var row = _list.Find("Equipment" + i);
            row.gameObject.SetActive(true);
            row.GetComponent<Text>().text = string.Format("{0} {1} {2}金", equipment.Name, equipment.Type.GetDescription(), equipment.PlayerPrice);
            var button = row.GetComponent<Button>();
            button.interactable = method != EquipmentGainMethod.CityShop || city.Gold >= equipment.PlayerPrice;
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                if (SelectEquipment != null)
                {
                    SelectEquipment(equipment.Id);
                }
            });
        }

        GameUI.MoveIn(gameObject, ShowPosition, Vector2.down);
    }

    public void Hide()
    {
        GameUI.MoveOut(gameObject, Vector2.up);
    }
}
