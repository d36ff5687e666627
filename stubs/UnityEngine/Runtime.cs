/*
 * Stand-in for the Unity engine loop, for the player and the tests (UnityEngine.StandIn.Runtime).
 * It keeps the scene roots, calls the MonoBehaviour messages (Awake/OnEnable when a component is
 * added to an active object, Start before its first Update, Update, LateUpdate, OnDisable,
 * OnDestroy), runs coroutines and Invoke calls, carries out deferred destroys and scene loads,
 * and holds the settings the engine would have had (data folder, Resources folder, editor flag,
 * platform, keys down this frame). Frame(dt) runs one frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Runtime
    {
        /// <summary>Builds the root GameObject of the named scene ("Canvas" with its driver scripts).</summary>
        public static Func<string, GameObject> SceneFactory;

        /// <summary>Called for each new component (added or cloned), before its Awake.</summary>
        public static Action<Component> ComponentAdded;

        /// <summary>Scene roots, those kept by DontDestroyOnLoad included.</summary>
        public static List<GameObject> Roots = new List<GameObject>();

        public static string DataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".sanguo-data");

        public static string ResourcesPath = Path.Combine(Path.GetDirectoryName(typeof(Runtime).Assembly.Location) ?? ".", "Resources");

        public static bool IsEditor;

        /// <summary>Application.platform; by default the editor or player of the running OS.</summary>
        public static RuntimePlatform? Platform;

        public static bool QuitRequested;

        /// <summary>Exceptions thrown by the game's messages and coroutines (logged, as Unity does).</summary>
        public static List<Exception> Exceptions = new List<Exception>();

        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        internal static readonly HashSet<int> mouseDown = new HashSet<int>(), mouseUp = new HashSet<int>();
        private static readonly HashSet<KeyCode> _pendingKeys = new HashSet<KeyCode>(), _releasedKeys = new HashSet<KeyCode>();
        private static readonly HashSet<int> _pendingMouse = new HashSet<int>(), _releasedMouse = new HashSet<int>();
        private static readonly List<KeyValuePair<Object, float>> _destroys = new List<KeyValuePair<Object, float>>();
        private static readonly List<KeyValuePair<string, LoadSceneMode>> _sceneLoads = new List<KeyValuePair<string, LoadSceneMode>>();
        internal static string activeScene = "";
        private static string _loadingScene;
        internal static readonly List<string> loadedScenes = new List<string>();

        /// <summary>The key is down during the next frame (GetKeyDown/GetKey) and up in the one after.</summary>
        public static void PressKey(KeyCode key)
        {
            _pendingKeys.Add(key);
            // As in Unity, the mouse keys are the mouse buttons (Mouse0 the left one).
            if (key >= KeyCode.Mouse0) PressMouse(key - KeyCode.Mouse0);
        }

        /// <summary>The mouse button is down during the next frame and up in the one after.</summary>
        public static void PressMouse(int button) { _pendingMouse.Add(button); }

        /// <summary>Clears every root and all state, for a fresh start.</summary>
        public static void Reset()
        {
            // Roots are only marked destroyed here, so their behaviours get no OnDisable or
            // OnDestroy, whereas Unity sends both when it tears a scene down.
            foreach (var root in Roots.ToArray()) MarkDestroyed(root);
            Roots.Clear();
            _destroys.Clear();
            _sceneLoads.Clear();
            _pendingKeys.Clear(); _releasedKeys.Clear(); keysDown.Clear(); keysUp.Clear();
            _pendingMouse.Clear(); _releasedMouse.Clear(); mouseDown.Clear(); mouseUp.Clear();
            Exceptions.Clear();
            loadedScenes.Clear();
            activeScene = "";
            QuitRequested = false;
            Time.Reset();
            PlayerPrefs.Reload();
            Resources.ClearCache();
        }

        /// <summary>Runs one frame of dt seconds: Starts, Update, Invokes, coroutines, LateUpdate,
        /// end-of-frame coroutines, destroys and scene loads.</summary>
        public static void Frame(float dt)
        {
            Time.Advance(dt);
            keysDown.Clear(); keysUp.Clear(); mouseDown.Clear(); mouseUp.Clear();
            keysUp.UnionWith(_releasedKeys); _releasedKeys.Clear();
            keysDown.UnionWith(_pendingKeys); _releasedKeys.UnionWith(_pendingKeys); _pendingKeys.Clear();
            mouseUp.UnionWith(_releasedMouse); _releasedMouse.Clear();
            mouseDown.UnionWith(_pendingMouse); _releasedMouse.UnionWith(_pendingMouse); _pendingMouse.Clear();

            foreach (var mb in LiveBehaviours())
            {
                if (mb.started || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                var start = FindMethod(mb.GetType(), "Start", 0);
                if (start == null) continue;
                if (typeof(IEnumerator).IsAssignableFrom(start.ReturnType))
                {
                    Guard(() => mb.StartCoroutine((IEnumerator)start.Invoke(mb, null)));
                }
                else
                {
                    Call(mb, start);
                }
            }
            foreach (var mb in LiveBehaviours()) if (mb.started && mb.isActiveAndEnabled) Send(mb, "Update");
            foreach (var mb in AllBehaviours()) RunInvokes(mb);
            foreach (var mb in AllBehaviours()) RunCoroutines(mb, false);
            foreach (var mb in LiveBehaviours()) if (mb.started && mb.isActiveAndEnabled) Send(mb, "LateUpdate");
            foreach (var mb in AllBehaviours()) RunCoroutines(mb, true);

            foreach (var pair in _destroys.ToArray())
            {
                if (pair.Value > Time.time) continue;
                _destroys.Remove(pair);
                DestroyNow(pair.Key);
            }
            var loads = _sceneLoads.ToArray();
            _sceneLoads.Clear();
            foreach (var load in loads) LoadSceneNow(load.Key, load.Value);
        }

        internal sealed class InvokeEntry
        {
            public string methodName;
            public float due, rate;
        }

        private static void RunInvokes(MonoBehaviour mb)
        {
            foreach (var entry in mb.invokes.ToArray())
            {
                if (mb.destroyed || entry.due > Time.time || !mb.invokes.Contains(entry)) continue;
                if (entry.rate > 0f) entry.due += entry.rate;
                else mb.invokes.Remove(entry);
                var method = FindMethod(mb.GetType(), entry.methodName, 0);
                if (method == null) Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + entry.methodName + " couldn't be called.");
                else Call(mb, method);
            }
        }

        private static void RunCoroutines(MonoBehaviour mb, bool endOfFrame)
        {
            foreach (var co in mb.coroutines.ToArray())
            {
                if (!co.done && co.Ready(endOfFrame)) Step(co);
            }
        }

        /// <summary>Runs the coroutine up to its next yield and records what it waits for.</summary>
        internal static void Step(Coroutine co)
        {
            co.waitObject = null;
            co.waitUntil = 0f;
            co.endOfFrame = false;
            co.stepFrame = Time.frameCount;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    Finish(co);
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) Finish(co);
                    continue;
                }
                var current = top.Current;
                if (current is WaitForSeconds wait) co.waitUntil = Time.time + wait.seconds;
                else if (current is WaitForEndOfFrame) co.endOfFrame = true;
                else if (current is Coroutine || current is AsyncOperation) co.waitObject = current;
                else if (current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                return;
            }
        }

        private static void Finish(Coroutine co)
        {
            co.done = true;
            co.owner.coroutines.Remove(co);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            _destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                ChangeHierarchy(go.transform, () => go.destroyed = true);
                foreach (var c in Subtree(go.transform).SelectMany(t => t.gameObject.components).OfType<MonoBehaviour>().ToArray())
                {
                    if (c.awoken) Send(c, "OnDestroy");
                }
                var parent = go.transform.parentTransform;
                if (parent != null) parent.children.Remove(go.transform);
                else RemoveRoot(go);
                MarkDestroyed(go);
            }
            else if (obj is Component component)
            {
                // Destroying a Transform is silently ignored here, whereas Unity refuses it and
                // logs an error telling to destroy the GameObject instead.
                if (component is Transform) return;
                if (component is MonoBehaviour mb)
                {
                    if (mb.onEnableCalled)
                    {
                        mb.onEnableCalled = false;
                        Send(mb, "OnDisable");
                    }
                    if (mb.awoken) Send(mb, "OnDestroy");
                    mb.StopAllCoroutines();
                    mb.CancelInvoke();
                }
                component.owner.components.Remove(component);
                component.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (var t in Subtree(go.transform).ToArray())
            {
                t.gameObject.destroyed = true;
                foreach (var c in t.gameObject.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour mb)
                    {
                        mb.coroutines.Clear();
                        mb.invokes.Clear();
                    }
                }
            }
        }

        internal static void LoadScene(string name, LoadSceneMode mode)
        {
            _sceneLoads.Add(new KeyValuePair<string, LoadSceneMode>(name, mode));
        }

        private static void LoadSceneNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var root in Roots.ToArray())
                {
                    if (!root.dontDestroyOnLoad) DestroyNow(root);
                }
                loadedScenes.Clear();
                activeScene = name;
            }
            loadedScenes.Add(name);
            Console.WriteLine("[scene] " + (mode == LoadSceneMode.Single ? "load " : "add ") + name);
            if (SceneFactory == null) return;
            _loadingScene = name;
            try
            {
                var root = SceneFactory(name);
                if (root != null) root.sceneName = name;
            }
            catch (Exception e)
            {
                Report(e);
            }
            finally
            {
                _loadingScene = null;
            }
        }

        internal static void UnloadScene(string name)
        {
            foreach (var root in Roots.ToArray())
            {
                if (root.sceneName == name && !root.dontDestroyOnLoad) ScheduleDestroy(root, 0f);
            }
            loadedScenes.Remove(name);
            Console.WriteLine("[scene] unload " + name);
        }

        internal static void AddRoot(GameObject go)
        {
            if (go.isAsset || go.destroyed) return;
            if (go.sceneName == null) go.sceneName = _loadingScene ?? activeScene;
            if (!Roots.Contains(go)) Roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) { Roots.Remove(go); }

        internal static IEnumerable<Transform> Subtree(Transform t)
        {
            yield return t;
            foreach (var child in t.children.ToArray())
            {
                foreach (var d in Subtree(child)) yield return d;
            }
        }

        internal static List<GameObject> AllGameObjects()
        {
            return Roots.ToArray().SelectMany(r => Subtree(r.transform)).Select(t => t.gameObject).Where(g => !g.destroyed).ToList();
        }

        private static List<MonoBehaviour> AllBehaviours()
        {
            return AllGameObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            return AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        }

        /// <summary>Runs a change of active flags or parents and sends Awake/OnEnable or OnDisable to
        /// the components whose object became active or inactive by it.</summary>
        internal static void ChangeHierarchy(Transform t, Action change)
        {
            var objects = Subtree(t).Select(x => x.gameObject).ToList();
            var before = objects.Select(g => g.activeInHierarchy).ToList();
            change();
            for (int i = 0; i < objects.Count; i++)
            {
                bool now = objects[i].activeInHierarchy;
                if (now == before[i]) continue;
                foreach (var mb in objects[i].components.OfType<MonoBehaviour>().ToArray())
                {
                    if (now) Activate(mb);
                    else Deactivate(mb, true);
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour, bool wasLive)
        {
            if (!(behaviour is MonoBehaviour mb)) return;
            if (behaviour.isActiveAndEnabled && !wasLive) Activate(mb);
            else if (!behaviour.isActiveAndEnabled && wasLive) Deactivate(mb, false);
        }

        internal static void ComponentCreated(Component component)
        {
            if (ComponentAdded != null) Guard(() => ComponentAdded(component));
            if (component is MonoBehaviour mb && component.gameObject.activeInHierarchy) Activate(mb);
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.isActiveAndEnabled && !mb.onEnableCalled && !mb.destroyed)
            {
                mb.onEnableCalled = true;
                Send(mb, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour mb, bool objectDeactivated)
        {
            if (objectDeactivated) mb.StopAllCoroutines();
            if (!mb.onEnableCalled) return;
            mb.onEnableCalled = false;
            Send(mb, "OnDisable");
        }

        /// <summary>Whether GetComponent adds a missing component of this type: any concrete
        /// component except those a scene holds only where it was built (Canvas, Camera).</summary>
        internal static bool AutoAdds(Type type)
        {
            // In Unity, GetComponent gives null for a component the object lacks; here a type that
            // passes this test is added instead.
            return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !typeof(Transform).IsAssignableFrom(type)
                && type != typeof(Canvas) && type != typeof(Camera);
        }

        private static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

        /// <summary>The instance method of that name and parameter count, public or not, declared on the
        /// type or a base type (the nearest wins), as Unity finds its messages.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            string key = type.FullName + "." + name + "/" + parameters;
            if (_methods.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition);
                if (found != null) break;
            }
            _methods[key] = found;
            return found;
        }

        private static void Send(MonoBehaviour mb, string message)
        {
            var method = FindMethod(mb.GetType(), message, 0);
            if (method != null) Call(mb, method);
        }

        private static void Call(MonoBehaviour mb, MethodInfo method)
        {
            Guard(() => method.Invoke(mb, null));
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Report(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }

        private static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static RuntimePlatform CurrentPlatform()
        {
            if (Platform.HasValue) return Platform.Value;
            bool windows = OperatingSystem.IsWindows(), mac = OperatingSystem.IsMacOS();
            if (IsEditor) return windows ? RuntimePlatform.WindowsEditor : mac ? RuntimePlatform.OSXEditor : RuntimePlatform.LinuxEditor;
            return windows ? RuntimePlatform.WindowsPlayer : mac ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        }
    }
}
