// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): runtime listeners kept in
// order and called by Invoke, so a test or the Player example can press a button or flip a toggle. They are
// held beside the event object, so Instantiate's field copy does not carry them to the clone (as in Unity). The
// persistent calls (a scene's or prefab's inspector wiring, added by UnityEditor.Events.UnityEventTools) are a
// serialized field: Instantiate copies them, a call on an object of the copied tree going to its copy, and Invoke
// calls them before the runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> s_Calls = new ConditionalWeakTable<UnityEventBase, List<Delegate>>();

        protected void Add(Delegate call) { if (call != null) s_Calls.GetOrCreateValue(this).Add(call); }
        protected void Remove(Delegate call) { var calls = s_Calls.GetOrCreateValue(this); int i = calls.LastIndexOf(call); if (i >= 0) calls.RemoveAt(i); }
        protected Delegate[] Calls => s_Calls.GetOrCreateValue(this).ToArray();

        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistent(Delegate call) => m_PersistentCalls.Add(new PersistentCall { m_Target = (Object)call.Target, m_Method = call.Method });
        protected void InvokePersistent(params object[] args) { foreach (var call in m_PersistentCalls.ToArray()) call.m_Method.Invoke(call.m_Target, BindingFlags.DoNotWrapExceptions, null, args, null); }

        [Serializable]
        class PersistentCall
        {
            public Object m_Target;
            public MethodInfo m_Method;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { InvokePersistent(); foreach (UnityAction call in Calls) call(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> call in Calls) call(arg0); }
    }
}
