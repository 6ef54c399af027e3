// Stand-in for Behavior Designer's tree components (BehaviorDesigner.Runtime; the asset is not rebuilt):
// ExternalBehaviorTree is an asset holding a task list and variables (read from JSON by Resources, see TreeJson.cs);
// BehaviorTree runs a per-object copy of it. The root is a sequence over the task list:
// each Update ticks the current task (OnStart when it becomes active, OnUpdate, OnEnd when done) and moves on while
// tasks succeed; the tree completes on a failure or at the end and restarts if RestartWhenComplete. A task's
// SharedVariable field with a Name is bound to the tree's variable of that name. While a BehaviorManager is awake,
// the trees leave their ticking to it: its Tick() ticks every enabled tree (the game's runner calls it on the fixed step).
using System;
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public class ExternalBehaviorTree : ScriptableObject
    {
        [Newtonsoft.Json.JsonProperty(ItemConverterType = typeof(TaskJson))] public List<Task> Tasks = new List<Task>();
        public List<SharedVariable> Variables = new List<SharedVariable>();
    }

    public abstract class Behavior : MonoBehaviour
    {
        [SerializeField] ExternalBehaviorTree externalBehavior;
        [SerializeField] bool startWhenEnabled = true;
        [SerializeField] bool restartWhenComplete;

        // Run state lives apart so that a copy made by Instantiate starts afresh instead of sharing the tasks.
        sealed class RunState
        {
            internal Behavior owner;
            internal Dictionary<string, SharedVariable> variables;
            internal List<Task> tasks;
            internal int index;
            internal bool running, paused, startPending;
            internal TaskStatus status;
        }
        [NonSerialized] RunState m_state;
        RunState State => m_state != null && ReferenceEquals(m_state.owner, this) ? m_state : m_state = new RunState { owner = this };

        public bool StartWhenEnabled { get => startWhenEnabled; set => startWhenEnabled = value; }
        public bool RestartWhenComplete { get => restartWhenComplete; set => restartWhenComplete = value; }
        public TaskStatus ExecutionStatus => State.status;
        public List<Task> Tasks => State.tasks;

        // Setting a tree replaces the running one; it starts at once when StartWhenEnabled holds.
        public ExternalBehaviorTree ExternalBehavior
        {
            get => externalBehavior;
            set
            {
                DisableBehavior();
                externalBehavior = value;
                m_state = null;
                // Asked to start while the object is inactive: it starts once the object wakes (Start).
                if (value != null && startWhenEnabled)
                {
                    if (isActiveAndEnabled) EnableBehavior();
                    else State.startPending = true;
                }
            }
        }

        public void EnableBehavior()
        {
            if (State.paused)
            {
                State.paused = false;
                ForActive(t => t.OnPause(false));
                return;
            }
            if (State.running) return;
            if (State.tasks == null) Initialize();
            State.running = true;
            State.index = 0;
            State.status = TaskStatus.Running;
        }

        public void DisableBehavior() => DisableBehavior(false);

        public void DisableBehavior(bool pause)
        {
            if (!State.running) return;
            if (pause)
            {
                if (State.paused) return;
                State.paused = true;
                ForActive(t => t.OnPause(true));
                return;
            }
            ForActive(t => { t.m_active = false; t.OnEnd(); });
            State.running = State.paused = false;
            State.index = 0;
            State.status = TaskStatus.Inactive;
        }

        public SharedVariable GetVariable(string name)
        {
            EnsureVariables();
            return name != null && State.variables.TryGetValue(name, out var v) ? v : null;
        }

        public void SetVariable(string name, SharedVariable item)
        {
            EnsureVariables();
            if (State.variables.TryGetValue(name, out var existing) && existing.GetType() == item.GetType())
                existing.SetValue(item.GetValue());
            else
            {
                item.Name = name;
                State.variables[name] = item;
            }
        }

        public void SetVariableValue(string name, object value)
        {
            var v = GetVariable(name);
            if (v == null) Debug.LogWarningFormat("No variable named {0} on behavior tree of {1}", name, this.name);
            else v.SetValue(value);
        }

        // One tick of the root sequence.
        public void Tick()
        {
            if (!State.running || State.paused) return;
            while (State.index < State.tasks.Count)
            {
                var status = State.tasks[State.index].Tick();
                if (status == TaskStatus.Running) return;
                if (status != TaskStatus.Success) { Complete(TaskStatus.Failure); return; }
                State.index++;
            }
            Complete(TaskStatus.Success);
        }

        void Complete(TaskStatus status)
        {
            State.status = status;
            State.index = 0;
            if (!restartWhenComplete) State.running = false;
        }

        void Start()
        {
            if ((startWhenEnabled || State.startPending) && externalBehavior != null && !State.running) EnableBehavior();
        }

        void Update()
        {
            if (BehaviorManager.instance == null) Tick();
        }

        void OnEnable() => BehaviorManager.s_behaviors.Add(this);

        void OnDisable() => BehaviorManager.s_behaviors.Remove(this);

        void OnDestroy() => DisableBehavior();

        void ForActive(Action<Task> action)
        {
            if (State.tasks == null) return;
            var active = new List<Task>();
            foreach (var t in State.tasks) t.Visit(x => { if (x.m_active) active.Add(x); });
            for (int i = active.Count - 1; i >= 0; i--) action(active[i]);
        }

        void EnsureVariables()
        {
            if (State.variables != null) return;
            State.variables = new Dictionary<string, SharedVariable>();
            if (externalBehavior == null) return;
            foreach (var v in externalBehavior.Variables)
                if (v != null && !string.IsNullOrEmpty(v.Name)) State.variables[v.Name] = v.CloneVariable();
        }

        // Copies the asset's tasks for this object, binds their shared variables, then sends OnAwake to each.
        void Initialize()
        {
            EnsureVariables();
            State.tasks = new List<Task>();
            if (externalBehavior != null)
                foreach (var t in externalBehavior.Tasks)
                    if (t != null) State.tasks.Add(CopyTask(t));
            foreach (var t in State.tasks) t.Visit(x => x.OnAwake());
        }

        // The copy is read afresh from the asset, the tasks under it too: each is bound to this object and its variables.
        Task CopyTask(Task template)
        {
            var copy = template.CloneTask();
            copy.Visit(task =>
            {
                task.Bind(this);
                for (var type = task.GetType(); type != typeof(Task); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (typeof(SharedVariable).IsAssignableFrom(field.FieldType))
                            field.SetValue(task, BindVariable(field, (SharedVariable)field.GetValue(task)));
            });
            return copy;
        }

        SharedVariable BindVariable(FieldInfo field, SharedVariable v)
        {
            if (v == null)
                return field.FieldType.IsAbstract ? null : (SharedVariable)Activator.CreateInstance(field.FieldType);
            if (string.IsNullOrEmpty(v.Name)) return v.CloneVariable();
            if (!State.variables.TryGetValue(v.Name, out var shared))
                State.variables[v.Name] = shared = v.CloneVariable();
            if (field.FieldType.IsInstanceOfType(shared)) return shared;
            Debug.LogWarningFormat("Variable {0} of {1} is a {2}, not a {3}", v.Name, name, shared.GetType().Name, field.FieldType.Name);
            return v.CloneVariable();
        }
    }

    public class BehaviorTree : Behavior { }

    // Ticks every enabled tree when told to, instead of their own Update.
    public class BehaviorManager : MonoBehaviour
    {
        public static BehaviorManager instance;
        internal static readonly List<Behavior> s_behaviors = new List<Behavior>();

        void Awake() => instance = this;

        public void Tick()
        {
            foreach (var behavior in s_behaviors.ToArray())
                if (behavior != null && behavior.isActiveAndEnabled) behavior.Tick();
        }
    }
}
