/*
 * Stand-in for the iTween tweening library: MoveTo, ScaleTo, ScaleFrom and ValueTo run as a
 * component on the object, move its values from start to end over "time" (after "delay") on the
 * player's frames, send "onupdate" with the current value, and when done send "oncomplete" with
 * "oncompleteparams" to the "oncompletetarget" object (the tweened object if none). A
 * "looptype" tween goes back and forth and never completes. A new move, scale or punch tween on an
 * object replaces the one of the same kind still running there, which stops and never sends its
 * "oncomplete"; value tweens run side by side. The easing curve is not drawn here:
 * values move linearly, and the end values and callbacks are what the game relies on.
 */
using System;
using System.Collections;

public class iTween : UnityEngine.MonoBehaviour
{
    public enum EaseType { linear, easeInCubic, easeOutCubic, easeInOutCubic, easeInOutBack }

    private enum Kind { Move, Scale, Value, Punch }

    private Kind _kind;
    private Hashtable _args;
    private UnityEngine.Vector3 _from, _to;
    private float _start, _time, _delay;
    private bool _loop, _local;

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void MoveTo(UnityEngine.GameObject target, Hashtable args)
    {
        bool local = args.ContainsKey("islocal") && (bool)args["islocal"];
        var t = target.transform;
        Launch(target, args, Kind.Move, local ? t.localPosition : t.position, (UnityEngine.Vector3)args["position"]);
    }

    public static void MoveFrom(UnityEngine.GameObject target, Hashtable args)
    {
        bool local = args.ContainsKey("islocal") && (bool)args["islocal"];
        var t = target.transform;
        var end = local ? t.localPosition : t.position;
        var start = (UnityEngine.Vector3)args["position"];
        if (local) t.localPosition = start; else t.position = start;
        Launch(target, args, Kind.Move, start, end);
    }

    /// <summary>A shake of the scale by "amount" that settles back where it started.</summary>
    public static void PunchScale(UnityEngine.GameObject target, Hashtable args)
    {
        var rest = target.transform.localScale;
        Launch(target, args, Kind.Punch, rest, rest + (UnityEngine.Vector3)args["amount"]);
    }

    public static void ScaleTo(UnityEngine.GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.Scale, target.transform.localScale, (UnityEngine.Vector3)args["scale"]);
    }

    public static void ScaleFrom(UnityEngine.GameObject target, Hashtable args)
    {
        var end = target.transform.localScale;
        var start = (UnityEngine.Vector3)args["scale"];
        target.transform.localScale = start;
        Launch(target, args, Kind.Scale, start, end);
    }

    public static void ValueTo(UnityEngine.GameObject target, Hashtable args)
    {
        float from = Convert.ToSingle(args["from"]), to = Convert.ToSingle(args["to"]);
        Launch(target, args, Kind.Value, new UnityEngine.Vector3(from, 0, 0), new UnityEngine.Vector3(to, 0, 0));
    }

    private static void Launch(UnityEngine.GameObject target, Hashtable args, Kind kind, UnityEngine.Vector3 from, UnityEngine.Vector3 to)
    {
        if (kind != Kind.Value)
        {
            foreach (var old in target.GetComponents<iTween>())
            {
                if (old._kind != kind) continue;
                old.enabled = false;
                Destroy(old);
            }
        }
        var tween = target.AddComponent<iTween>();
        tween._kind = kind;
        tween._args = args;
        tween._from = from;
        tween._to = to;
        tween._local = args.ContainsKey("islocal") && (bool)args["islocal"];
        tween._time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween._delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        tween._loop = args.ContainsKey("looptype") && !"none".Equals(args["looptype"]?.ToString());
        tween._start = UnityEngine.Time.time;
    }

    private void Update()
    {
        float elapsed = UnityEngine.Time.time - _start - _delay;
        if (elapsed < 0) return;
        float p = _time <= 0 ? 1f : elapsed / _time;
        if (_loop)
        {
            p %= 2f;
            if (p > 1f) p = 2f - p;
        }
        else if (p > 1f) p = 1f;
        Apply(_kind == Kind.Punch ? _from + (_to - _from) * (float)Math.Sin(Math.PI * p) : _from + (_to - _from) * p);
        if (_loop || p < 1f) return;
        Destroy(this);
        if (_args.ContainsKey("oncomplete"))
        {
            var target = _args["oncompletetarget"] as UnityEngine.GameObject ?? gameObject;
            target.SendMessage((string)_args["oncomplete"], _args["oncompleteparams"], UnityEngine.SendMessageOptions.DontRequireReceiver);
        }
    }

    private void Apply(UnityEngine.Vector3 value)
    {
        switch (_kind)
        {
            case Kind.Move:
                if (_local) transform.localPosition = value; else transform.position = value;
                break;
            case Kind.Scale:
            case Kind.Punch:
                transform.localScale = value;
                break;
            default:
                if (_args.ContainsKey("onupdate"))
                {
                    var target = _args["onupdatetarget"] as UnityEngine.GameObject ?? gameObject;
                    target.SendMessage((string)_args["onupdate"], value.x, UnityEngine.SendMessageOptions.DontRequireReceiver);
                }
                break;
        }
    }
}
