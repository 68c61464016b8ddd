// Stand-in for the Unity player loop: what the host (stubs/Player, tests) drives. One RunFrame is one
// frame: pending Start()s, FixedUpdate (once per Time.fixedDeltaTime of the frame's time), Update, coroutines, Invoke timers, LateUpdate, end-of-frame coroutines,
// then the Destroy()s of the frame. Time advances by a fixed 1/30 s step per frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static GameObject constructingOwner;
        internal static int frame;
        internal static int? levelLoaded;
        internal static readonly InputState<KeyCode> keys = new InputState<KeyCode>();
        internal static readonly InputState<string> buttons = new InputState<string>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static bool gamepadUsed;
        static float fixedTime;
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();

        class Timer
        {
            public MonoBehaviour owner;
            public string method;
            public Action action;
            public float at, repeat;
        }

        /// <summary>The root objects of the scene (incl. DontDestroyOnLoad ones), in creation order.</summary>
        public static IList<GameObject> rootObjects { get { return roots; } }

        public static void SetKey(KeyCode key, bool down) { keys.Set(key, down); gamepadUsed |= down && key >= KeyCode.JoystickButton0; }

        public static void SetButton(string name, bool down) { buttons.Set(name, down); gamepadUsed |= down && name.StartsWith("Joystick Button "); }

        public static void SetAxis(string name, float value) { axes[name] = value; }

        /// <summary>Shows or hides the device's on-screen keyboard (TouchScreenKeyboard.visible) while the player types.</summary>
        public static void SetKeyboard(bool visible) { TouchScreenKeyboard.visible = visible; }

        /// <summary>The player ends as Unity's does: OnApplicationQuit to every active object, then the PlayerPrefs are saved.</summary>
        public static void Quit()
        {
            foreach (GameObject go in AllObjects(false).ToList()) go.Deliver("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        public static void RunFrame()
        {
            frame++;
            Time.frameCount = frame;
            // Game time moves on by Time.deltaTime at each call, however much wall-clock time went
            // by, whereas Unity's deltaTime is the measured length of the previous frame.
            Time.time += Time.deltaTime;
            keys.NextFrame();
            buttons.NextFrame();
            if (levelLoaded.HasValue) {
                int level = levelLoaded.Value;
                levelLoaded = null;
                foreach (GameObject go in AllObjects(false).ToList()) go.Deliver("OnLevelWasLoaded", level);
            }
            List<MonoBehaviour> behaviours = AllObjects(false).SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in behaviours)
                if (!b.started && Live(b)) { b.started = true; Call(b, "Start", null); }
            // The FixedUpdate catch-up has no cap here, whereas Unity stops one frame's catch-up
            // once it reaches Time.maximumDeltaTime.
            for (; fixedTime + Time.fixedDeltaTime <= Time.time; fixedTime += Time.fixedDeltaTime)
                foreach (MonoBehaviour b in behaviours) if (b.started && Live(b)) Call(b, "FixedUpdate", null);
            foreach (MonoBehaviour b in behaviours) if (b.started && Live(b)) Call(b, "Update", null);
            ResumeCoroutines(false);
            foreach (Timer t in timers.ToList()) {
                if (t.at > Time.time || !timers.Contains(t)) continue;
                if (t.repeat > 0) t.at += t.repeat; else timers.Remove(t);
                if (t.action != null) t.action();
                else if (t.owner) Call(t.owner, t.method, null);
                else timers.Remove(t);
            }
            foreach (MonoBehaviour b in behaviours) if (b.started && Live(b)) Call(b, "LateUpdate", null);
            ResumeCoroutines(true);
            List<Object> doomed = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (Object o in doomed) Object.DestroyImmediate(o);
        }

        /// <summary>Destroys every object at once and forgets timers, coroutines, input and the loaded scene.</summary>
        public static void Reset()
        {
            foreach (GameObject go in roots.ToList()) go.DestroyNow();
            roots.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            timers.Clear();
            keys.Clear();
            buttons.Clear();
            axes.Clear();
            TouchScreenKeyboard.visible = false;
            gamepadUsed = false;
            levelLoaded = null;
            Application.loadedLevelName = "";
            Application.loadedLevel = 0;
        }

        static bool Live(MonoBehaviour b) { return b && b.enabled && b.gameObject.activeInHierarchy; }

        internal static IEnumerable<GameObject> AllObjects(bool includeInactive)
        {
            var stack = new Stack<GameObject>(roots.AsEnumerable().Reverse());
            while (stack.Count > 0) {
                GameObject go = stack.Pop();
                if (!go || (!includeInactive && !go.activeSelf)) continue;
                yield return go;
                for (int i = go.transform.children.Count - 1; i >= 0; i--) stack.Push(go.transform.children[i].gameObject);
            }
        }

        internal static void QueueDestroy(Object obj) { if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj); }

        internal static void After(float seconds, Action action) { timers.Add(new Timer { action = action, at = Time.time + seconds }); }

        internal static void AddTimer(MonoBehaviour owner, string method, float time, float repeat)
        {
            timers.Add(new Timer { owner = owner, method = method, at = Time.time + time, repeat = repeat });
        }

        internal static void CancelTimers(MonoBehaviour owner, string method)
        {
            timers.RemoveAll(t => ReferenceEquals(t.owner, owner) && (method == null || t.method == method));
        }

        internal static bool HasTimer(MonoBehaviour owner, string method)
        {
            return timers.Any(t => ReferenceEquals(t.owner, owner) && (method == null || t.method == method));
        }

        /// <summary>The method a message of that name reaches: the most derived one, public or not.</summary>
        internal static MethodInfo Method(Type type, string name, bool withArgument)
        {
            var key = (type, name, withArgument);
            MethodInfo found;
            if (methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType) {
                MethodInfo[] candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters).ToArray();
                found = candidates.FirstOrDefault(m => m.GetParameters().Length == (withArgument ? 1 : 0)) ?? candidates.FirstOrDefault();
            }
            return methods[key] = found;
        }

        /// <summary>An exception thrown out of a script's message or coroutine, which the engine logs (a test runner listens).</summary>
        public static event Action<Exception> exceptionLogged;

        static void Logged(Exception e)
        {
            Debug.LogException(e);
            if (exceptionLogged != null) exceptionLogged(e);
        }

        /// <summary>Sends a message to one script; false when it has no such method. Exceptions are logged, as Unity does.</summary>
        internal static bool Call(MonoBehaviour target, string name, object value)
        {
            MethodInfo m = Method(target.GetType(), name, value != null);
            if (m == null) return false;
            object[] args = null;
            if (m.GetParameters().Length == 1) {
                Type p = m.GetParameters()[0].ParameterType;
                args = new[] { value == null && p.IsValueType ? Activator.CreateInstance(p) : value };
            }
            try {
                // Any message whose method returns an IEnumerator is started as a coroutine here,
                // Update, FixedUpdate and LateUpdate included, whereas Unity reports an error for
                // those three and runs them as plain methods.
                IEnumerator routine = m.Invoke(target, args) as IEnumerator;
                if (routine != null) target.StartCoroutine(routine);
            } catch (Exception e) {
                Logged(e is TargetInvocationException ? e.InnerException : e);
            }
            return true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            if (owner.gameObject != null && !owner.gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            co.steppedFrame = frame;
            while (!co.done) {
                if (co.owner.destroyed) { co.done = true; break; }
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Logged(e); co.done = true; break; }
                if (!more) {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator) { co.stack.Push((IEnumerator)current); continue; }
                co.waitingFor = current;
                if (current is WaitForSeconds) co.until = Time.time + ((WaitForSeconds)current).seconds;
                return;
            }
            coroutines.Remove(co);
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.waitingFor;
            if (endOfFrame || w is WaitForEndOfFrame) return endOfFrame && w is WaitForEndOfFrame;
            if (co.steppedFrame == frame) return false;
            if (w is WaitForSeconds) return Time.time >= co.until;
            if (w is WWW) return ((WWW)w).isDone;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            return true;
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToList()) {
                if (co.done) continue;
                GameObject go = co.owner.gameObject;
                if (co.owner.destroyed || (go != null && !go.activeInHierarchy)) { StopCoroutine(co); continue; }
                if (Ready(co, endOfFrame)) Step(co);
            }
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            coroutines.Remove(co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.Where(c => ReferenceEquals(c.owner, owner) && c.stack.Contains(routine)).ToList()) StopCoroutine(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToList()) StopCoroutine(co);
        }
    }

    /// <summary>Keys or buttons: held now, went down / up since the previous frame.</summary>
    internal class InputState<T>
    {
        readonly HashSet<T> held = new HashSet<T>();
        HashSet<T> pendingDown = new HashSet<T>(), pendingUp = new HashSet<T>(), down = new HashSet<T>(), up = new HashSet<T>();

        public void Set(T key, bool isDown)
        {
            if (isDown && held.Add(key)) pendingDown.Add(key);
            if (!isDown && held.Remove(key)) pendingUp.Add(key);
        }

        public void NextFrame()
        {
            down = pendingDown;
            up = pendingUp;
            pendingDown = new HashSet<T>();
            pendingUp = new HashSet<T>();
        }

        public bool Get(T key) { return held.Contains(key) || down.Contains(key); }
        public bool Down(T key) { return down.Contains(key); }
        public bool Up(T key) { return up.Contains(key); }

        public void Clear()
        {
            held.Clear(); pendingDown.Clear(); pendingUp.Clear(); down.Clear(); up.Clear();
        }
    }
}
