// Stand-in for Unity's coroutine types (the engine is not rebuilt): Coroutine, YieldInstruction and the wait
// instructions, CustomYieldInstruction (WaitUntil/WaitWhile/WaitForSecondsRealtime) and AsyncOperation. The
// EngineLoop resumes each coroutine in the frame phase its wait instruction names.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_until;
        public WaitForSecondsRealtime(float time) { m_until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => m_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_done;
        float m_progress;
        Action<AsyncOperation> m_completed;
        internal Action m_activate;
        internal int m_createdFrame = Time.frameCount;

        public bool isDone => m_done;
        public float progress { get => m_done ? 1f : m_progress; internal set => m_progress = value; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (m_done) value(this); else m_completed += value; }
            remove { m_completed -= value; }
        }

        // Called by the stand-ins that own an operation (scene loads, web requests, resource loads). From another
        // thread the completion is handed to the main loop.
        internal void Complete()
        {
            if (m_done) return;
            if (!EngineLoop.OnMainThread) { EngineLoop.Post(Complete); return; }
            m_done = true;
            try { m_completed?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }

        // A scene load or unload: the coroutines waiting on it go on as it completes, before the loaded scene's
        // objects Start (as in Unity, where code after `yield return LoadSceneAsync(...)` runs before their Start).
        internal System.Collections.Generic.List<Coroutine> m_waiters;
        internal void ResumeWaiters()
        {
            var waiters = m_waiters;
            m_waiters = null;
            if (waiters != null) foreach (var w in waiters) w.ResumeAfter(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal readonly string m_methodName;
        internal bool m_done;
        object m_wait;
        int m_waitFrame;
        long m_waitPhase;
        float m_waitUntil;
        Coroutine m_child;
        bool m_started;
        System.Collections.Generic.List<Coroutine> m_waiters;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_owner = owner; m_routine = routine; m_methodName = methodName;
            EngineLoop.s_coroutines.Add(this);
        }

        internal void Step()
        {
            if (m_done) return;
            object current;
            bool first = !m_started;
            m_started = true;
            try
            {
                if (!m_routine.MoveNext()) { Stop(); if (!first) ResumeWaiters(); return; }
                current = m_routine.Current;
            }
            catch (Exception e) { Debug.LogException(e, m_owner); Stop(); return; }
            m_wait = current;
            m_waitFrame = Time.frameCount;
            m_waitPhase = EngineLoop.s_phase;
            if (current is WaitForSeconds w) m_waitUntil = Time.time + w.m_Seconds;
            else if (current is IEnumerator e && !(current is CustomYieldInstruction))
            {
                m_child = new Coroutine(m_owner, e, null);
                m_owner.m_coroutines.Add(m_child);
                m_wait = m_child;
                m_child.Step();
            }
            if (m_wait is Coroutine c && !c.m_done) (c.m_waiters ??= new System.Collections.Generic.List<Coroutine>()).Add(this);
            if (m_wait is AsyncOperation op && !op.isDone) (op.m_waiters ??= new System.Collections.Generic.List<Coroutine>()).Add(this);
        }

        internal void ResumeAfter(AsyncOperation op)
        {
            if (!m_done && m_wait == op) Step();
        }

        // A coroutine that waited on this one continues in the same frame this one ends.
        void ResumeWaiters()
        {
            if (m_waiters == null) return;
            foreach (var w in m_waiters) if (!w.m_done && w.m_wait == this) w.Step();
            m_waiters = null;
        }

        internal void Stop()
        {
            m_done = true;
            m_owner.m_coroutines.Remove(this);
            m_child?.Stop();
        }

        internal bool Ready(EngineLoop.Phase phase)
        {
            if (m_done) return false;
            switch (m_wait)
            {
                case WaitForFixedUpdate _: return phase == EngineLoop.Phase.Fixed && EngineLoop.s_phase > m_waitPhase;
                case WaitForEndOfFrame _: return phase == EngineLoop.Phase.EndOfFrame && EngineLoop.s_phase > m_waitPhase;
            }
            if (phase != EngineLoop.Phase.Update || Time.frameCount <= m_waitFrame) return false;
            switch (m_wait)
            {
                case WaitForSeconds _: return Time.time >= m_waitUntil;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine c: return c.m_done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }
    }
}
