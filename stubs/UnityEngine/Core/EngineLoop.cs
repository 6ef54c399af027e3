// Stand-in for the Unity player's main loop (the engine is not rebuilt): the static entry the Player example
// and tests call to advance frames. A frame: Time advances, Start, FixedUpdate steps (+ WaitForFixedUpdate),
// Update, coroutines, Invoke timers, LateUpdate, WaitForEndOfFrame, then deferred destroys and scene loads.
// Engine systems of the stand-in (the Animator, the UNet transport) hook in at fixed points of the frame
// (OnFrame); the hooks are registrations of the stand-in's code, not scene objects, so Reset keeps them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> s_scriptables = new List<ScriptableObject>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<InvokeTimer> s_invokes = new List<InvokeTimer>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly ConcurrentQueue<Action> s_posted = new ConcurrentQueue<Action>();
        static int s_mainThread = Environment.CurrentManagedThreadId;
        internal static long s_phase;

        internal enum Phase { Fixed, Update, EndOfFrame }
        internal enum FramePoint { BeforeUpdate, BeforeLateUpdate, AfterLateUpdate }
        static readonly List<Action>[] s_hooks = { new List<Action>(), new List<Action>(), new List<Action>() };
        internal sealed class InvokeTimer { public MonoBehaviour owner; public MethodInfo method; public float due, rate; public bool cancelled; }

        public static float DeltaTime { get; set; } = 1f / 30f;
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool LogToConsole { get; set; } = true;
        public static bool QuitRequested { get; internal set; }

        internal static bool OnMainThread => Environment.CurrentManagedThreadId == s_mainThread;
        internal static void Post(Action action) => s_posted.Enqueue(action);
        internal static void OnFrame(FramePoint point, Action callback) { lock (s_hooks) s_hooks[(int)point].Add(callback); }
        // An engine system's own statics back to a new process's (the UNet transport's server, clients and wire), run by Reset.
        static readonly List<Action> s_resetHooks = new List<Action>();
        internal static void OnReset(Action callback) { lock (s_resetHooks) s_resetHooks.Add(callback); }

        static void RunHooks(FramePoint point)
        {
            Action[] hooks;
            lock (s_hooks) hooks = s_hooks[(int)point].ToArray();
            foreach (var h in hooks) Guard(h, null);
        }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }
        public static bool RunUntil(Func<bool> cond, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++) { if (cond()) return true; Frame(); }
            return cond();
        }

        public static void Frame()
        {
            s_mainThread = Environment.CurrentManagedThreadId;
            while (s_posted.TryDequeue(out var a)) Guard(a, null);
            Time.Advance(DeltaTime);

            foreach (var mb in s_behaviours.ToArray())
                if (!mb.m_started && mb.isActiveAndEnabled) { mb.m_started = true; Lifecycle.Send(mb, Lifecycle.Msg.Start); }

            while (Time.timeScale > 0 && Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-5f)
            {
                Time.s_fixedTime += Time.fixedDeltaTime;
                Time.s_inFixed = true;
                try
                {
                    Call(Lifecycle.Msg.FixedUpdate);
                    RunCoroutines(Phase.Fixed);
                }
                finally { Time.s_inFixed = false; }
            }
            RunHooks(FramePoint.BeforeUpdate);
            Call(Lifecycle.Msg.Update);
            RunCoroutines(Phase.Update);
            RunInvokes();
            RunHooks(FramePoint.BeforeLateUpdate);
            Call(Lifecycle.Msg.LateUpdate);
            RunHooks(FramePoint.AfterLateUpdate);
            RunCoroutines(Phase.EndOfFrame);

            for (int i = 0; i < s_destroyQueue.Count; i++)
                if (s_destroyQueue[i].Value <= Time.s_time) { var o = s_destroyQueue[i].Key; s_destroyQueue.RemoveAt(i--); DestroyNow(o); }
            SceneManager.ProcessPending();
            Compact();
        }

        static void Call(Lifecycle.Msg msg)
        {
            foreach (var mb in s_behaviours.ToArray())
                if (mb.m_started && mb.isActiveAndEnabled) Lifecycle.Send(mb, msg);
        }

        static void RunCoroutines(Phase phase)
        {
            s_phase++;
            foreach (var co in s_coroutines.ToArray())
            {
                bool ready;
                try { ready = co.Ready(phase); }
                catch (Exception e) { Debug.LogException(e, co.m_owner); co.Stop(); continue; }
                if (ready) co.Step();
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        static void RunInvokes()
        {
            foreach (var t in s_invokes.ToArray())
            {
                int guard = 0;
                while (!t.cancelled && !t.owner.m_destroyed && Time.s_time >= t.due && guard++ < 100)
                {
                    if (t.rate > 0) t.due += t.rate; else { t.cancelled = true; t.owner.m_invokes.Remove(t); }
                    Guard(() => t.method.Invoke(t.owner, t.method.GetParameters().Length == 0 ? null : new object[1]), t.owner);
                }
            }
            s_invokes.RemoveAll(t => t.cancelled || t.owner.m_destroyed);
        }

        static void Guard(Action a, Object context)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, context); }
            catch (Exception e) { Debug.LogException(e, context); }
        }

        // ---- destruction ----
        internal static void QueueDestroy(Object obj, float t)
        {
            float due = t > 0 ? Time.s_time + t : float.NegativeInfinity;
            if (!s_destroyQueue.Any(p => ReferenceEquals(p.Key, obj) && p.Value <= due))
                s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, due));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) Lifecycle.Deactivate(go);
                    DestroyTree(go);
                    go.m_transform.m_parent?.m_children.Remove(go.m_transform);
                    go.m_transform.m_parent = null;
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead: " + t.name);
                    break;
                case Component c:
                    if (c is Behaviour b && b.m_onEnabled) { b.m_onEnabled = false; if (b is MonoBehaviour) Lifecycle.Send(b, Lifecycle.Msg.OnDisable); }
                    DestroyComponent(c);
                    c.m_gameObject.m_components.Remove(c);
                    break;
                case ScriptableObject so:
                    Lifecycle.Send(so, Lifecycle.Msg.OnDisable);
                    Lifecycle.Send(so, Lifecycle.Msg.OnDestroy);
                    so.m_destroyed = true;
                    s_scriptables.Remove(so);
                    break;
                default:
                    obj.m_destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.m_components.ToArray()) DestroyComponent(c);
            foreach (var child in go.m_transform.m_children.ToArray()) DestroyTree(child.m_gameObject);
            go.m_destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                if (mb.m_awoken) Lifecycle.Send(mb, Lifecycle.Msg.OnDestroy);
            }
            c.m_destroyed = true;
        }

        static void Compact()
        {
            s_gameObjects.RemoveAll(g => g.m_destroyed);
            s_behaviours.RemoveAll(b => b.m_destroyed);
        }

        // ---- application events ----
        public static void Pause(bool paused) => Broadcast(Lifecycle.Msg.OnApplicationPause, paused);
        public static void Focus(bool focused) => Broadcast(Lifecycle.Msg.OnApplicationFocus, focused);
        public static void Quit()
        {
            QuitRequested = true;
            Broadcast(Lifecycle.Msg.OnApplicationQuit, null);
        }
        static void Broadcast(Lifecycle.Msg msg, object arg)
        {
            foreach (var mb in s_behaviours.ToArray())
                if (!mb.m_destroyed && mb.m_awoken) Lifecycle.Send(mb, msg, arg);
        }

        // ---- start-up and reset ----
        public static void RegisterScene(int buildIndex, string name, Action<Scene> build = null) =>
            SceneManager.Register(buildIndex, name, build);

        public static void Boot(Assembly gameAssembly)
        {
            Type[] types;
            try { types = gameAssembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var methods = types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(p => p.a != null && p.m.GetParameters().Length == 0).ToList();
            foreach (var p in methods.Where(p => p.a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)) Guard(() => p.m.Invoke(null, null), null);
            SceneManager.LoadFirstScene();
            foreach (var p in methods.Where(p => p.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad)) Guard(() => p.m.Invoke(null, null), null);
        }

        public static void Reset()
        {
            s_mainThread = Environment.CurrentManagedThreadId;
            // Again while OnDestroy handlers made new objects (a helper object made on demand), so none outlives the reset.
            for (int pass = 0; pass < 3 && s_gameObjects.Any(g => g); pass++)
                foreach (var go in s_gameObjects.ToArray())
                    if (go && go.m_transform.m_parent == null) DestroyNow(go);
            var assets = Resources.Forget();
            foreach (var so in s_scriptables.ToArray()) if (!assets.Contains(so)) DestroyNow(so);
            s_gameObjects.Clear(); s_behaviours.Clear(); s_scriptables.Clear();
            s_coroutines.Clear(); s_invokes.Clear(); s_destroyQueue.Clear();
            while (s_posted.TryDequeue(out _)) { }
            Action[] resets;
            lock (s_resetHooks) resets = s_resetHooks.ToArray();
            foreach (var r in resets) Guard(r, null);
            SceneManager.ResetAll();
            PlayerPrefs.ResetMemory();
            Time.ResetAll();
            DeltaTime = 1f / 30f;
            Platform = RuntimePlatform.LinuxPlayer;
            QuitRequested = false;
        }
    }
}
