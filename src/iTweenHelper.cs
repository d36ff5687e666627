/*
 * Short forms of the iTween calls the screens use: local moves, scales, punches and UI fades,
 * each built from iTween.Hash. AttachiTweenCompleteEvent remembers a handler and its argument for
 * an object, and the next tween started on that object carries it as its oncomplete callback, so
 * a handler fires once, when that tween ends (GameUI hides panels and changes scenes this way).
 * The bool of each helper makes the tween loop back and forth (it then never completes).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class iTweenHelper
{
    /// <summary>
    /// 动画完成事件
    /// </summary>
    private class CompleteEvent
    {
        public Action<object> Handler;
        public object Param;
    }

    /// <summary>
    /// 等待下一个动画的完成事件
    /// </summary>
    private static Dictionary<GameObject, CompleteEvent> _pendingEvents = new Dictionary<GameObject, CompleteEvent>();

    /// <summary>
    /// 为对象的下一个动画附加完成事件
    /// </summary>
    /// <param name="go">GameObject</param>
    /// <param name="handler">完成时执行</param>
    /// <param name="param">参数</param>
    public static void AttachiTweenCompleteEvent(GameObject go, Action<object> handler, object param)
    {
        _pendingEvents[go] = new CompleteEvent { Handler = handler, Param = param };
    }

    public static void LocalMoveTo(GameObject go, Vector3 position, float time, float delay = 0, bool loop = false, iTween.EaseType easetype = iTween.EaseType.linear)
    {
        iTween.MoveTo(go, _hash(go, time, delay, loop, easetype, "position", position, "islocal", true));
    }

    public static void LocalMoveFrom(this GameObject go, Vector3 position, float time, float delay = 0, bool loop = false, iTween.EaseType easetype = iTween.EaseType.linear)
    {
        iTween.MoveFrom(go, _hash(go, time, delay, loop, easetype, "position", position, "islocal", true));
    }

    public static void PunchScale(this GameObject go, Vector3 amount, float time, float delay = 0, bool loop = false)
    {
        iTween.PunchScale(go, _hash(go, time, delay, loop, iTween.EaseType.linear, "amount", amount));
    }

    public static void ScaleTo(GameObject go, Vector3 scale, float time, float delay = 0, bool loop = false, iTween.EaseType easetype = iTween.EaseType.linear)
    {
        iTween.ScaleTo(go, _hash(go, time, delay, loop, easetype, "scale", scale));
    }

    public static void ScaleFrom(GameObject go, Vector3 scale, float time, float delay = 0, bool loop = false, iTween.EaseType easetype = iTween.EaseType.linear)
    {
        iTween.ScaleFrom(go, _hash(go, time, delay, loop, easetype, "scale", scale));
    }

    /// <summary>
    /// 界面淡出, 结束时 CanvasGroup 的透明度为 0
    /// </summary>
    public static void UIFadeOut(GameObject go, float time = 0.5f)
    {
        _fade(go, 1f, 0f, time);
    }

    /// <summary>
    /// 界面淡入, 结束时 CanvasGroup 的透明度为 1
    /// </summary>
    public static void UIFadeIn(GameObject go, float time = 0.5f)
    {
        _fade(go, 0f, 1f, time);
    }

    private static void _fade(GameObject go, float from, float to, float time)
    {
        _getReceiver(go);
        iTween.ValueTo(go, _hash(go, time, 0, false, iTween.EaseType.linear, "from", from, "to", to,
            "onupdate", "OniTweenFade", "onupdatetarget", go));
    }

    /// <summary>
    /// 组合动画参数, 并取走对象上等待的完成事件
    /// </summary>
    private static Hashtable _hash(GameObject go, float time, float delay, bool loop, iTween.EaseType easetype, params object[] args)
    {
        Hashtable hash = iTween.Hash(args);
        hash["time"] = time;
        hash["delay"] = delay;
        hash["easetype"] = easetype;
        if (loop)
        {
            hash["looptype"] = "pingPong";
        }

        CompleteEvent completeEvent;
        if (_pendingEvents.TryGetValue(go, out completeEvent))
        {
            _pendingEvents.Remove(go);
            _getReceiver(go);
            hash["oncomplete"] = "OniTweenComplete";
            hash["oncompletetarget"] = go;
            hash["oncompleteparams"] = completeEvent;
        }

        return hash;
    }

    private static iTweenReceiver _getReceiver(GameObject go)
    {
        iTweenReceiver receiver = go.GetComponent<iTweenReceiver>();
        if (receiver == null)
        {
            receiver = go.AddComponent<iTweenReceiver>();
        }

        return receiver;
    }

    /// <summary>
    /// 接收 iTween 回调的组件
    /// </summary>
    public class iTweenReceiver : MonoBehaviour
    {
        public void OniTweenComplete(object param)
        {
            CompleteEvent completeEvent = (CompleteEvent)param;
            completeEvent.Handler(completeEvent.Param);
        }

        public void OniTweenFade(float alpha)
        {
            CanvasGroup group = GetComponent<CanvasGroup>();
            if (group == null)
            {
                group = gameObject.AddComponent<CanvasGroup>();
            }

            group.alpha = alpha;
        }
    }
}
