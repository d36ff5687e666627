/*
 * Types a formatted message (GameUI markers) into the Text on this object, a few characters per
 * frame, after an optional delay. Showing is true until the whole text stands. Then, after
 * closeTime seconds, the object is hidden if asked and the callback runs once. A new ShowMessage
 * replaces the message being typed and its callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessageController : MonoBehaviour
{
    /// <summary>
    /// Characters typed per second.
    /// </summary>
    public float Speed = 40f;

    private Text _text;
    private string _message;
    private Action _callback;
    private float _timer;
    private float _delay;
    private float _closeTime;
    private bool _hide;
    private bool _waiting;

    /// <summary>
    /// True while the message is still being typed.
    /// </summary>
    public bool Showing { get; private set; }

    void Awake()
    {
        _text = GetComponent<Text>();
    }

    /// <summary>
    /// 显示信息
    /// </summary>
    /// <param name="message">带格式的信息</param>
    /// <param name="callback">显示完毕后执行</param>
    /// <param name="delay">开始前等待的时间</param>
    /// <param name="closeTime">显示完毕后等待的时间</param>
    /// <param name="hide">结束时是否隐藏</param>
    public void ShowMessage(string message, Action callback, float delay = 0, float closeTime = 0, bool hide = false)
    {
        gameObject.SetActive(true);
        _message = message ?? string.Empty;
        _callback = callback;
        _delay = delay;
        _closeTime = closeTime;
        _hide = hide;
        _timer = 0;
        _text.text = string.Empty;
        Showing = true;
        _waiting = true;
    }

    void Update()
    {
        if (!_waiting)
        {
            return;
        }

        _timer += Time.deltaTime;
        var count = (int)((_timer - _delay) * Speed);
        if (Showing && count > 0)
        {
            _text.text = GameUI.FormatTextToRich(_message.Substring(0, Math.Min(count, _message.Length)));
            Showing = count < _message.Length;
            _timer = Showing ? _timer : 0;
        }
        else if (!Showing && _timer >= _closeTime)
        {
            _waiting = false;
            if (_hide)
            {
                gameObject.SetActive(false);
            }

            if (_callback != null)
            {
                _callback();
            }
        }
    }
}
