/*
 * Stand-in for the Unity API: UnityEngine.Events, UnityEngine.UI, UnityEngine.EventSystems and
 * UnityEngine.UI.Extensions. Controls keep their state and fire their events; Press/Submit/
 * Pointer are how the player (or a test) acts on them, and the EventSystem then holds the
 * object acted on as its current selection, as a click does in Unity.
 */
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    /// <summary>
    /// Listeners added at runtime are the only ones kept and invoked here; Unity's UnityEvent also
    /// calls the persistent listeners set up in the Inspector.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction call) { _listeners.Remove(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        public int listenerCount { get { return _listeners.Count; } }
        public void Invoke() { foreach (var l in _listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { _listeners.Remove(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }
        public int listenerCount { get { return _listeners.Count; } }
        public void Invoke(T0 arg0) { foreach (var l in _listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        /// <summary>Whether the player can act on it now: interactable, active and enabled.</summary>
        public bool IsInteractable() { return interactable && isActiveAndEnabled; }

        /// <summary>
        /// This sets the field directly, so no Select or Deselect events reach either object,
        /// unlike Unity's Select, which goes through the event system's SetSelectedGameObject.
        /// </summary>
        protected void Select() { EventSystem.current.currentSelectedGameObject = gameObject; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>A click: the selection moves here and onClick fires, if the button can be used.</summary>
        public bool Press()
        {
            if (!IsInteractable()) return false;
            Select();
            onClick.Invoke();
            return true;
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        private bool _isOn;

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                // Turning a toggle on here turns off only toggles of the same group found under
                // the same parent, inactive ones included; Unity's ToggleGroup turns off every
                // toggle registered with it wherever it sits in the hierarchy.
                if (value && group != null && transform.parent != null)
                {
                    foreach (var other in transform.parent.GetComponentsInChildren<Toggle>(true))
                    {
                        if (other != this && other.group == group) other.isOn = false;
                    }
                }
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>A click: turns it on, or off unless its group keeps one on.</summary>
        public bool Press()
        {
            if (!IsInteractable()) return false;
            Select();
            if (!isOn || group == null || group.allowSwitchOff) isOn = !isOn;
            return true;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue;
        public float maxValue = 1f;
        public bool wholeNumbers;
        private float _value;

        public float value
        {
            get { return _value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = (float)Math.Round(v);
                if (_value == v) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public int characterLimit;
        private string _text = "";

        public string text
        {
            get { return _text; }
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (_text == v) return;
                _text = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>The player types a whole value and leaves the field.</summary>
        public void Submit(string value)
        {
            Select();
            text = value;
            onEndEdit.Invoke(text);
        }
    }
}

namespace UnityEngine.EventSystems
{
    using UnityEngine.Events;

    public class EventSystem : MonoBehaviour
    {
        private static EventSystem _current;

        /// <summary>The one event system; made on first use, as every scene holds one.</summary>
        public static EventSystem current
        {
            // Unity returns null when no event system is active; this stub makes one on the first
            // read instead.
            get
            {
                if (_current == null) _current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return _current;
            }
            set { _current = value; }
        }

        public GameObject currentSelectedGameObject;
    }

    public class BaseEventData
    {
        /// <summary>
        /// The argument is ignored, so selectedObject reads the current event system; Unity reads
        /// the one passed in.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
        public GameObject selectedObject { get { return EventSystem.current.currentSelectedGameObject; } }
    }

    public enum EventTriggerType
    {
        PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll,
        UpdateSelected, Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        /// <summary>The player's pointer acts on the object: each entry of that type fires.</summary>
        public void Fire(EventTriggerType type)
        {
            EventSystem.current.currentSelectedGameObject = gameObject;
            var data = new BaseEventData(EventSystem.current);
            foreach (var entry in triggers.ToArray())
            {
                if (entry.eventID == type) entry.callback.Invoke(data);
            }
        }
    }
}

namespace UnityEngine.UI.Extensions
{
    /// <summary>A filled polygon; VerticesDistances are its vertices' radii (1 = full).</summary>
    public class UIPolygon : Graphic
    {
        public int sides = 4;
        public float[] VerticesDistances = new float[5];
        /// <summary>
        /// An empty body, so nothing is rebuilt; in Unity this marks the graphic's mesh for a
        /// rebuild.
        /// </summary>
        public void SetVerticesDirty() { }
    }
}
