/*
 * The panel that plays a battle event (attack, flight, purchase, cure, study, search, victory):
 * its picture and text show for a moment, then the panel closes and the caller's callback runs.
 * A click on the panel closes it at once; the callback runs only once either way.
 */
using System;
using Game.Logic;
using UnityEngine;
using UnityEngine.UI;

public class BattleEventController : MonoBehaviour
{
    private const float SHOW_TIME = 1.5f;

    private Action _callback;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(_close);
    }

    public void Show(BattleEvent eve, string message, Action callback)
    {
        _callback = callback;
        gameObject.SetActive(true);
        transform.Find("imgEvent").GetComponent<Image>().sprite = AlleriaUnity.Load<Sprite>("Battle/Event/event" + (int)eve);
        transform.Find("txtEvent").GetComponent<Text>().text = message;
        Debug.Log(message);
        this.Invoke(_close, SHOW_TIME);
    }

    private void _close()
    {
        if (_callback == null) return;
        var callback = _callback;
        _callback = null;
        gameObject.SetActive(false);
        callback();
    }
}
