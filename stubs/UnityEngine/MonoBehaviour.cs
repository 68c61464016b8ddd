// Stand-in for UnityEngine.Behaviour and MonoBehaviour (enabled state, coroutines, Invoke timers),
// the yield instructions and the script attributes. The frame loop that drives them is EngineHost.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set { if (isEnabled != value) { isEnabled = value; EnabledChanged(); } }
        }

        public bool isActiveAndEnabled { get { return isEnabled && gameObject != null && gameObject.activeInHierarchy; } }

        internal virtual void EnabledChanged() {}
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        internal override void EnabledChanged()
        {
            if (destroyed || gameObject == null || !gameObject.activeInHierarchy) return;
            if (enabled && !awoken) return;
            EngineHost.Call(this, enabled ? "OnEnable" : "OnDisable", null);
        }

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine); }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            return StartCoroutine((IEnumerator)EngineHost.Method(GetType(), methodName, value != null).Invoke(this, value != null ? new[] { value } : null));
        }

        public void StopCoroutine(Coroutine routine) { EngineHost.StopCoroutine(routine); }

        public void StopCoroutine(IEnumerator routine) { EngineHost.StopCoroutine(this, routine); }

        public void StopAllCoroutines() { EngineHost.StopCoroutines(this); }

        public void Invoke(string methodName, float time) { EngineHost.AddTimer(this, methodName, time, 0); }

        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineHost.AddTimer(this, methodName, time, repeatRate); }

        public void CancelInvoke() { EngineHost.CancelTimers(this, null); }

        public void CancelInvoke(string methodName) { EngineHost.CancelTimers(this, methodName); }

        public bool IsInvoking() { return EngineHost.HasTimer(this, null); }

        public bool IsInvoking(string methodName) { return EngineHost.HasTimer(this, methodName); }

        public static void print(object message) { Debug.Log(message); }
    }

    public class YieldInstruction {}

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction {}

    /// <summary>A running coroutine: a stack of iterators (nested IEnumerators run inside it) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly System.Collections.Generic.Stack<IEnumerator> stack = new System.Collections.Generic.Stack<IEnumerator>();
        internal object waitingFor;
        internal float until;
        internal int steppedFrame;
        internal bool done;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute {}

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute {}

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute {}

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Unity's attribute also has a third type field and a three-type constructor, which this
        /// stub lacks.
        /// </summary>
        public Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        /// <summary>
        /// The menu name is ignored here; Unity keeps it on the attribute for the editor's
        /// component menu.
        /// </summary>
        public AddComponentMenu(string menuName) {}
    }
}
