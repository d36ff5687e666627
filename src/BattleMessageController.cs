/*
 * The battle's message bar: a general's face, name and words, or a plain line. A callback, when
 * given, runs once the delay has passed, which is how the battle screens chain their steps; a
 * newer message replaces the text but does not cancel an earlier pending callback.
 */
using System;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class BattleMessageController : MonoBehaviour
{
    private Transform _face;
    private Text _name;
    private Text _message;

    private void Awake()
    {
        _face = transform.Find("imgFace");
        _name = transform.Find("txtName").GetComponent<Text>();
        _message = transform.Find("txtMessage").GetComponent<Text>();
    }

    public void ShowGeneralMessage(BattleArmy army, string message, Action callback = null, float delay = 0f)
    {
        _face.gameObject.SetActive(true);
        _face.GetComponent<Image>().sprite = GameUI.GetGeneralImage(army.General.Data);
        _name.text = army.General.Data.Name;
        _show(message, callback, delay);
    }

    public void ShowOnlyMessage(string message, Action callback = null, float delay = 0f)
    {
        _face.gameObject.SetActive(false);
        _name.text = string.Empty;
        _show(message, callback, delay);
    }

    private void _show(string message, Action callback, float delay)
    {
        gameObject.SetActive(true);
        _message.text = GameUI.FormatTextToRich(message);
        Debug.Log(message);
        if (callback == null) return;
        if (delay > 0f) this.Invoke(callback, delay);
        else callback();
    }
}
