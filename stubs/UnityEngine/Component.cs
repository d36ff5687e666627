/*
 * Stand-in for the Unity API: Component, Behaviour and MonoBehaviour. A component lives on one
 * GameObject and reaches its siblings through it. MonoBehaviour runs its coroutines and its
 * Invoke/InvokeRepeating calls on the frame loop of UnityEngine.StandIn.Runtime, which also calls
 * its Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy methods, found by reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return owner == null ? null : owner.transform; } }

        public override string name
        {
            get { return owner == null ? null : owner.name; }
            set { if (owner != null) owner.name = value; }
        }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public bool CompareTag(string tag) { return owner.CompareTag(tag); }

        /// <summary>
        /// This goes through GameObject.GetComponent, so in this stub a missing concrete component
        /// type is added to the owner and returned, where Unity returns null.
        /// </summary>
        public T GetComponent<T>() { return owner.GetComponent<T>(); }

        public Component GetComponent(Type type) { return owner.GetComponent(type); }

        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            owner.SendMessage(methodName, value, options);
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                bool wasLive = isActiveAndEnabled;
                _enabled = value;
                Runtime.EnabledChanged(this, wasLive);
            }
        }

        public bool isActiveAndEnabled { get { return _enabled && owner != null && owner.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, onEnableCalled;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        [NonSerialized] internal readonly List<Runtime.InvokeEntry> invokes = new List<Runtime.InvokeEntry>();

        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            Runtime.Step(co);
            return co;
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var method = Runtime.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (method == null) throw new MissingMethodException(GetType().Name, methodName);
            var routine = (IEnumerator)method.Invoke(this, value == null ? null : new[] { value });
            var co = StartCoroutine(routine);
            if (co != null) co.methodName = methodName;
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.Holds(routine)) StopCoroutine(co);
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.methodName == methodName) StopCoroutine(co);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (var co in coroutines.ToArray()) StopCoroutine(co);
        }

        public void Invoke(string methodName, float time)
        {
            invokes.Add(new Runtime.InvokeEntry { methodName = methodName, due = Time.time + time, rate = -1f });
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invokes.Add(new Runtime.InvokeEntry { methodName = methodName, due = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke() { invokes.Clear(); }

        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.methodName == methodName); }

        public bool IsInvoking() { return invokes.Count > 0; }

        public bool IsInvoking(string methodName) { return invokes.Exists(i => i.methodName == methodName); }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
