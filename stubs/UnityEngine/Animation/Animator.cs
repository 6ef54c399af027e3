// Stand-in for Unity's animation types (Animator, AnimatorStateInfo, AnimatorCullingMode, RuntimeAnimatorController,
// StateMachineBehaviour, AnimationEvent, Animation): nothing is animated, but the Animator runs its controller's state
// machine. The controller is plain data standing for what Unity's editor bakes into the asset: layers of named states (a
// length in seconds, 0 = instant; StateMachineBehaviours; transitions; the animation events of the state's clip), any-
// state transitions and a default state.
// A transition names its destination state, has conditions on parameters (AnimatorConditionMode, as Unity's) and/or
// an exit time (normalized); transitions are instant (no blending). It is built in code or loaded by Resources from
// JSON, e.g. {"$type":"RuntimeAnimatorController","layers":[{"defaultState":"Idle","states":[{"name":"Idle",
// "length":0.5,"behaviours":[{"$type":"OnExitStateMachineBehaviour","_eventName":"x"}],"transitions":[{"destination":
// "Out","conditions":[{"mode":"If","parameter":"In"}]}]},{"name":"Out"}]}]}.
// Each enabled Animator on an active object steps once a frame between Update and LateUpdate (time scaled by
// speed), per layer: it enters the default state (OnStateEnter) or calls OnStateUpdate on the current state, then
// takes the first transition that holds (any-state ones first; a trigger is used up by the transition it fires):
// OnStateExit, then OnStateEnter on the new state. As the state's time passes an animation event's time (0 included, on
// entry), the event calls its function on every script of the Animator's GameObject that has it, as Unity's
// AnimationEvent does (no parameter, or the event's string, float, int or the event itself; none: Unity's error).
// Each Animator has its own copies of the controller's behaviours.
// Disabling it resets it to the default state; Rebind also clears the parameters. StringToHash is a stable CRC-32
// of the name. The legacy Animation has no clips and never plays.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public enum AnimatorConditionMode { If = 1, IfNot = 2, Greater = 3, Less = 4, Equals = 6, NotEqual = 7 }

    public class RuntimeAnimatorController : ScriptableObject
    {
        public List<Layer> layers = new List<Layer>();

        [Serializable]
        public class Layer
        {
            public string name = "Base Layer";
            public string defaultState;
            public List<State> states = new List<State>();
            public List<Transition> anyStateTransitions = new List<Transition>();
        }

        [Serializable]
        public class State
        {
            public string name = "";
            public float length;
            public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
            public List<Transition> transitions = new List<Transition>();
            public List<AnimationEvent> events = new List<AnimationEvent>();
        }

        [Serializable]
        public class Transition
        {
            public string destination;
            public List<Condition> conditions = new List<Condition>();
            public bool hasExitTime;
            public float exitTime = 1f;
            public bool canTransitionToSelf = true;
        }

        [Serializable]
        public class Condition
        {
            public AnimatorConditionMode mode = AnimatorConditionMode.If;
            public string parameter = "";
            public float threshold;
        }
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName = "";
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_Path;
        internal float m_Time, m_Length;

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return m_Path != 0 && (hash == m_Path || hash == m_Name);
        }
        public int shortNameHash => m_Name;
        public int fullPathHash => m_Path;
        public float normalizedTime => m_Time;
        public float length => m_Length;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        static readonly List<Animator> s_all = new List<Animator>();
        static Animator() => EngineLoop.OnFrame(EngineLoop.FramePoint.BeforeLateUpdate, StepAll);

        RuntimeAnimatorController m_controller;
        Run m_run;

        // Parameters and the running machine; a copy made by Instantiate shares the reference, so it is owned.
        sealed class Run
        {
            public Animator owner;
            public readonly Dictionary<int, object> values = new Dictionary<int, object>();
            public readonly HashSet<int> triggers = new HashSet<int>();
            public RuntimeAnimatorController builtFrom;
            public LayerRun[] layers = new LayerRun[0];
            public int epoch;
        }
        sealed class LayerRun
        {
            public RuntimeAnimatorController.Layer def;
            public int index;
            public StateRun[] states;
            public StateRun defaultState, current, pending;
            public float time, pendingTime;
        }
        sealed class StateRun
        {
            public RuntimeAnimatorController.State def;
            public int hash, pathHash;
            public StateMachineBehaviour[] behaviours;
        }
        enum Callback { Enter, Update, Exit }

        public Animator() { lock (s_all) s_all.Add(this); }

        public static int StringToHash(string name) => (int)Crc32.Compute(Encoding.UTF8.GetBytes(name ?? ""));

        public RuntimeAnimatorController runtimeAnimatorController { get => m_controller; set => m_controller = value; }
        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }
        public bool isInitialized => m_controller != null && isActiveAndEnabled;

        Run R => m_run != null && ReferenceEquals(m_run.owner, this) ? m_run : (m_run = new Run { owner = this });

        Run Machine
        {
            get
            {
                var r = R;
                if (!ReferenceEquals(r.builtFrom, m_controller)) Build(r);
                return r;
            }
        }

        void Build(Run r)
        {
            DropBehaviours(r);
            r.builtFrom = m_controller;
            r.epoch++;
            r.layers = Each(m_controller ? m_controller.layers : null).Select((l, i) =>
            {
                var lr = new LayerRun { def = l, index = i };
                lr.states = Each(l.states).Select(s => new StateRun
                {
                    def = s,
                    hash = StringToHash(s.name),
                    pathHash = StringToHash(l.name + "." + s.name),
                    behaviours = Each(s.behaviours).Where(b => b != null).Select(b =>
                    {
                        var copy = Instantiate(b);
                        copy.name = b.name;
                        return copy;
                    }).ToArray()
                }).ToArray();
                lr.defaultState = (string.IsNullOrEmpty(l.defaultState) ? null : Find(lr, StringToHash(l.defaultState))) ?? lr.states.FirstOrDefault();
                return lr;
            }).ToArray();
        }

        static void DropBehaviours(Run r)
        {
            foreach (var b in r.layers.SelectMany(l => l.states).SelectMany(s => s.behaviours))
                if (b != null) Destroy(b);
            r.layers = new LayerRun[0];
        }

        static IEnumerable<T> Each<T>(List<T> list) where T : class => list?.Where(x => x != null) ?? Enumerable.Empty<T>();
        static StateRun Find(LayerRun l, int hash) => l.states.FirstOrDefault(s => s.hash == hash || s.pathHash == hash);

        // ---- parameters ----
        T Get<T>(int id) => R.values.TryGetValue(id, out var v) && v is T t ? t : default;
        void Set(int id, object value, bool trigger)
        {
            var r = R;
            r.values[id] = value;
            if (trigger) r.triggers.Add(id); else r.triggers.Remove(id);
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => Set(id, true, true);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => Set(id, false, true);
        public void SetBool(string name, bool value) => Set(StringToHash(name), value, false);
        public void SetBool(int id, bool value) => Set(id, value, false);
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetFloat(string name, float value) => Set(StringToHash(name), value, false);
        public void SetFloat(int id, float value) => Set(id, value, false);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);

        // ---- states and behaviours ----
        public T GetBehaviour<T>() where T : StateMachineBehaviour => GetBehaviours<T>().FirstOrDefault();
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour =>
            Machine.layers.SelectMany(l => l.states).SelectMany(s => s.behaviours).Where(b => b != null).OfType<T>().ToArray();

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var r = Machine;
            if (layerIndex < 0 || layerIndex >= r.layers.Length) { Debug.LogWarning("Invalid Layer Index '" + layerIndex + "'"); return default; }
            var l = r.layers[layerIndex];
            return l.current != null ? Info(l, l.current) : default;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            foreach (var l in Machine.layers)
            {
                var s = layer < 0 || l.index == layer ? Find(l, stateNameHash) : null;
                if (s == null) continue;
                l.pending = s;
                l.pendingTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
                return;
            }
            Debug.LogWarning("Animator.GotoState: State could not be found");
        }

        public void Rebind()
        {
            var r = Machine;
            r.values.Clear();
            r.triggers.Clear();
            r.epoch++;
            foreach (var l in r.layers) { l.current = l.pending = null; l.time = 0f; }
        }

        // ---- the frame step ----
        static void StepAll()
        {
            Animator[] all;
            lock (s_all) all = s_all.ToArray();
            foreach (var a in all)
            {
                if (a.m_destroyed)
                {
                    lock (s_all) s_all.Remove(a);
                    if (a.m_run != null && ReferenceEquals(a.m_run.owner, a)) DropBehaviours(a.m_run);
                }
                else if (!a.isActiveAndEnabled)
                {
                    if (a.m_run != null && ReferenceEquals(a.m_run.owner, a))
                        foreach (var l in a.m_run.layers) { l.current = null; l.time = 0f; }
                }
                else if (a.m_controller) a.Step(Time.deltaTime * a.speed);
            }
        }

        void Step(float dt)
        {
            var r = Machine;
            int epoch = r.epoch;
            foreach (var l in r.layers)
            {
                if (l.pending != null) { var to = l.pending; l.pending = null; Switch(r, l, to, l.pendingTime); }
                else if (l.current == null) { if (l.defaultState != null) Switch(r, l, l.defaultState, 0f); }
                else
                {
                    var from = l.time;
                    l.time = Math.Max(0f, l.time + dt);
                    Call(r, l, l.current, Callback.Update);
                    if (r.epoch == epoch && isActiveAndEnabled) Events(l.current, from, l.time);
                }
                if (r.epoch != epoch || !isActiveAndEnabled) return;
                if (l.current == null) continue;
                var fired = Pick(r, l, out var dest);
                if (fired == null) continue;
                foreach (var c in Each(fired.conditions))
                    if (c.mode == AnimatorConditionMode.If && r.triggers.Contains(StringToHash(c.parameter))) r.values[StringToHash(c.parameter)] = false;
                Switch(r, l, dest, 0f);
                if (r.epoch != epoch || !isActiveAndEnabled) return;
            }
        }

        void Switch(Run r, LayerRun l, StateRun to, float normalizedTime)
        {
            int epoch = r.epoch;
            if (l.current != null) Call(r, l, l.current, Callback.Exit);
            if (r.epoch != epoch) return;
            l.current = to;
            l.time = Math.Max(0f, normalizedTime) * to.def.length;
            Call(r, l, to, Callback.Enter);
            if (r.epoch == epoch && isActiveAndEnabled) Events(to, -1f, l.time);
        }

        // The state's clip events whose time lies in (from, to], each to the scripts of this object that have its function.
        void Events(StateRun s, float from, float to)
        {
            foreach (var e in Each(s.def.events).Where(e => e.time > from && e.time <= to).ToArray())
            {
                var received = false;
                foreach (var mb in gameObject.GetComponents<MonoBehaviour>())
                {
                    var method = Receiver(mb.GetType(), e.functionName);
                    if (method == null) continue;
                    received = true;
                    var parameter = method.GetParameters().Select(p => p.ParameterType).FirstOrDefault();
                    object arg = parameter == null ? null : parameter == typeof(string) ? e.stringParameter
                        : parameter == typeof(float) ? e.floatParameter : parameter == typeof(int) ? (object)e.intParameter : e;
                    try { method.Invoke(mb, parameter == null ? null : new[] { arg }); }
                    catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, mb); }
                }
                if (!received)
                    Debug.LogError("AnimationEvent '" + e.functionName + "' on animation '" + s.def.name + "' has no receiver! Are you missing a component?");
            }
        }

        static MethodInfo Receiver(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var method = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                if (method != null) return method;
            }
            return null;
        }

        void Call(Run r, LayerRun l, StateRun s, Callback callback)
        {
            int epoch = r.epoch;
            var info = Info(l, s);
            foreach (var b in s.behaviours)
            {
                if (b == null) continue;
                try
                {
                    if (callback == Callback.Enter) b.OnStateEnter(this, info, l.index);
                    else if (callback == Callback.Update) b.OnStateUpdate(this, info, l.index);
                    else b.OnStateExit(this, info, l.index);
                }
                catch (Exception e) { Debug.LogException(e, b); }
                if (r.epoch != epoch) return;
            }
        }

        static AnimatorStateInfo Info(LayerRun l, StateRun s) => new AnimatorStateInfo
        {
            m_Name = s.hash, m_Path = s.pathHash, m_Length = s.def.length,
            m_Time = s.def.length > 0f ? l.time / s.def.length : 1f,
        };

        RuntimeAnimatorController.Transition Pick(Run r, LayerRun l, out StateRun dest)
        {
            foreach (var t in Each(l.def.anyStateTransitions))
                if (Holds(r, l, t, true, out dest)) return t;
            foreach (var t in Each(l.current.def.transitions))
                if (Holds(r, l, t, false, out dest)) return t;
            dest = null;
            return null;
        }

        static bool Holds(Run r, LayerRun l, RuntimeAnimatorController.Transition t, bool anyState, out StateRun dest)
        {
            dest = t.destination != null ? Find(l, StringToHash(t.destination)) : null;
            if (dest == null || (anyState && dest == l.current && !t.canTransitionToSelf)) return false;
            bool conditioned = t.conditions != null && t.conditions.Count > 0;
            if (!conditioned && !t.hasExitTime) return false;
            if (t.hasExitTime && Info(l, l.current).normalizedTime < t.exitTime) return false;
            return !conditioned || t.conditions.All(c => c != null && Holds(r, c));
        }

        static bool Holds(Run r, RuntimeAnimatorController.Condition c)
        {
            r.values.TryGetValue(StringToHash(c.parameter), out var v);
            float x = v is float f ? f : v is int i ? i : 0f;
            switch (c.mode)
            {
                case AnimatorConditionMode.If: return v is bool b && b;
                case AnimatorConditionMode.IfNot: return !(v is bool nb && nb);
                case AnimatorConditionMode.Greater: return x > c.threshold;
                case AnimatorConditionMode.Less: return x < c.threshold;
                case AnimatorConditionMode.Equals: return x == c.threshold;
                case AnimatorConditionMode.NotEqual: return x != c.threshold;
                default: return false;
            }
        }
    }

    public class Animation : Behaviour
    {
        public bool isPlaying => false;
        public bool Play() => false;
        public void Stop() { }
    }
}
