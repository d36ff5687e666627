/*
 * Shows two officers side by side with their weapon and armour icons, lets the player mark each
 * slot pair for swapping, and reports that choice to a caller. Show fills the panel and resets the
 * state. Each exchange button flips a bit in _mode and animates the two icons trading places.
 * Confirm hides the panel and passes the final _mode to the callback. This class changes no
 * officer data itself; the callback receives only the flags.
 */
using UnityEngine;
using Game.Logic;
using Game.Data;
using System;
using UnityEngine.UI;

public class EquipmentExchangeController : MonoBehaviour {
    public Vector2 ShowPosition = new Vector2(0f, 44f);

    /// <summary>
    /// Set by each Show and invoked by Confirm.
    /// </summary>
    private Action<EquipmentExchangeMode> _callback;
    /// <summary>
    /// Bit flags for the slots to swap. Each click on an exchange button flips its bit, so pressing
    /// it twice returns that slot to unswapped.
    /// </summary>
    private EquipmentExchangeMode _mode;

    private Transform _leftGeneralUI;
    private Transform _rightGeneralUI;
    private Transform _leftWeaponUI;
    private Transform _rightWeaponUI;
    private Transform _leftArmorUI;
    private Transform _rightArmorUI;

    private Button _weaponExchange;
    private Button _armorExchange;

    /// <summary>
    /// Icon positions captured in Awake from the scene layout. Show restores them because an
    /// earlier swap animation leaves the icons in each other's places.
    /// </summary>
    private Vector2 _oldLeftWeaponPos;
    private Vector2 _oldRightWeaponPos;
    private Vector2 _oldLeftArmorPos;
    private Vector2 _oldRightArmorPos;

    void Awake() {
        _leftGeneralUI = transform.Find("General/Left");
        _rightGeneralUI = transform.Find("General/Right");
        _leftWeaponUI = transform.Find("Weapon/Left");
        _rightWeaponUI = transform.Find("Weapon/Right");
        _leftArmorUI = transform.Find("Armor/Left");
        _rightArmorUI = transform.Find("Armor/Right");
        _weaponExchange = transform.Find("Weapon/Exchange").GetComponent<Button>();
        _armorExchange = transform.Find("Armor/Exchange").GetComponent<Button>();
        transform.Find("Confirm").GetComponent<Button>().onClick.AddListener(Confirm);
        _weaponExchange.onClick.AddListener(ExchangeWeapon);
        _armorExchange.onClick.AddListener(ExchangeArmor);

        _oldLeftWeaponPos = _leftWeaponUI.localPosition;
        _oldRightWeaponPos = _rightWeaponUI.localPosition;
        _oldLeftArmorPos = _leftArmorUI.localPosition;
        _oldRightArmorPos = _rightArmorUI.localPosition;
    }

    public void Show(General leftGeneral, General rightGeneral, Action<EquipmentExchangeMode> callback) {
        // A call while the panel is already active is ignored, so the first caller's officers and
        // callback stay in place.
        if (gameObject.activeSelf)
            return;

        _callback = callback;
        _mode = EquipmentExchangeMode.None;
        _leftWeaponUI.localPosition = _oldLeftWeaponPos;
        _rightWeaponUI.localPosition = _oldRightWeaponPos;
        _leftArmorUI.localPosition = _oldLeftArmorPos;
        _rightArmorUI.localPosition = _oldRightArmorPos;

        _leftGeneralUI.GetComponent<Image>().sprite = GameUI.GetGeneralImage(leftGeneral);
        _leftGeneralUI.Find("Text").GetComponent<Text>().text = leftGeneral.Name;
        _rightGeneralUI.GetComponent<Image>().sprite = GameUI.GetGeneralImage(rightGeneral);
        _rightGeneralUI.Find("Text").GetComponent<Text>().text = rightGeneral.Name;
        _leftWeaponUI.GetComponent<Image>().sprite = GameUI.GetEquipmentImage(leftGeneral.GetWeapon());
        _rightWeaponUI.GetComponent<Image>().sprite = GameUI.GetEquipmentImage(rightGeneral.GetWeapon());
        _leftArmorUI.GetComponent<Image>().sprite = GameUI.GetEquipmentImage(leftGeneral.GetArmor());
        _rightArmorUI.GetComponent<Image>().sprite = GameUI.GetEquipmentImage(rightGeneral.GetArmor());

        _weaponExchange.interactable = true;
        _armorExchange.interactable = true;
        GameUI.MoveIn(gameObject, ShowPosition, Vector2.down);
    }

    private void ExchangeWeapon() {
        // For example, the first click turns None into Weapon and a second click turns it back to
        // None, with the Armor bit left as it was.
        if ((_mode & EquipmentExchangeMode.Weapon) > 0) {
            _mode &= (~EquipmentExchangeMode.Weapon);
        }
        else {
            _mode |= EquipmentExchangeMode.Weapon;
        }
        ShowExchange(_leftWeaponUI, _rightWeaponUI, _weaponExchange);
    }

    private void ExchangeArmor() {
        if ((_mode & EquipmentExchangeMode.Armor) > 0) {
            _mode &= (~EquipmentExchangeMode.Armor);
        }
        else {
            _mode |= EquipmentExchangeMode.Armor;
        }        
        ShowExchange(_leftArmorUI, _rightArmorUI, _armorExchange);
    }

    private void Confirm() {
        Hide();
        if (_callback != null)
            _callback(_mode);
    }

    private void ShowExchange(Transform one, Transform two, Button exchangeButton) {
        // The button is disabled during the move so a second click can't start a swap from
        // mid-animation positions. It is re-enabled after 0.6 s, when the tweens end.
        exchangeButton.interactable = false;
        // The first icon's position is saved before its tween is set up, so the second tween
        // targets where the first icon started.
        var tmpPos = one.localPosition;
        iTweenHelper.LocalMoveTo(one.gameObject, two.localPosition, 0.6f, 0, false, iTween.EaseType.easeOutCubic);
        iTweenHelper.LocalMoveTo(two.gameObject, tmpPos, 0.6f, 0, false, iTween.EaseType.easeOutCubic);
        AlleriaUnity.Invoke(this, () => exchangeButton.interactable = true, 0.6f);
    }

    public void Hide() {
        GameUI.MoveOut(gameObject, Vector2.up);
    }
}
