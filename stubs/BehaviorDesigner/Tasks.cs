// Stand-in for Behavior Designer's tasks (BehaviorDesigner.Runtime.Tasks; the asset is not rebuilt): the task
// base with its owner, gameObject/transform and lifecycle (OnAwake once, OnStart when it becomes active, OnUpdate
// each tick, OnEnd when it finishes, OnPause), the Action/Conditional kinds, decorators over one child, and the
// task attributes. Behavior (Behavior.cs) drives them, each tree its own copies of its asset's tasks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    public enum TaskStatus { Inactive, Failure, Success, Running }

    public abstract class Task
    {
        protected GameObject gameObject;
        protected Transform transform;
        [NonSerialized] internal bool m_active;
        [NonSerialized] internal Newtonsoft.Json.Linq.JObject m_fields; // its serialized fields in the tree's asset
        public Behavior Owner { get; internal set; }

        public virtual void OnAwake() { }
        public virtual void OnStart() { }
        public virtual TaskStatus OnUpdate() => TaskStatus.Success;
        public virtual void OnEnd() { }
        public virtual void OnPause(bool paused) { }
        public virtual void OnDrawGizmos() { }

        protected T GetComponent<T>() => gameObject.GetComponent<T>();
        protected Component GetComponent(Type type) => gameObject.GetComponent(type);
        protected static T[] FindObjectsOfType<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

        internal void Bind(Behavior owner)
        {
            Owner = owner;
            gameObject = owner.gameObject;
            transform = owner.transform;
        }

        // A tree's own copy: a new task (its constructor and field initialisers run) given the asset's serialized fields.
        internal Task CloneTask() => TaskJson.Read(GetType(), m_fields);

        // Runs one tick of this task: activates it (OnStart) if needed, updates it and ends it (OnEnd) once it is done.
        internal TaskStatus Tick()
        {
            if (!m_active) { m_active = true; OnStart(); }
            var status = Execute();
            if (status != TaskStatus.Running) { m_active = false; OnEnd(); }
            return status;
        }

        internal virtual TaskStatus Execute() => OnUpdate();

        internal virtual void Visit(System.Action<Task> action) => action(this);

        // Ends this task and those under it that are active.
        internal void End() => Visit(t => { if (t.m_active) { t.m_active = false; t.OnEnd(); } });
    }

    public abstract class Action : Task { }

    public abstract class Conditional : Task { }

    public abstract class ParentTask : Task
    {
        [Newtonsoft.Json.JsonProperty(ItemConverterType = typeof(TaskJson))] public List<Task> Children = new List<Task>();

        internal override void Visit(System.Action<Task> action)
        {
            action(this);
            foreach (var child in Children) child.Visit(action);
        }
    }

    // Runs its one child; while CanExecute() answers false the child is held and the decorator keeps running.
    public abstract class Decorator : ParentTask
    {
        public virtual bool CanExecute() => true;

        internal override TaskStatus Execute()
        {
            if (Children.Count == 0) return TaskStatus.Success;
            if (!CanExecute()) return TaskStatus.Running;
            return Children[0].Tick();
        }
    }

    // How a sequence's leading conditional tasks are watched once it has moved past them: Self checks them again each
    // tick and fails the sequence once one fails; LowerPriority, while a later branch of the selector above it runs,
    // checks them each tick and, once they all hold, ends the running branch and runs this sequence again.
    public enum AbortType { None, Self, LowerPriority, Both }

    // The composites a tree's asset names (the game's code names none): Sequence runs its children in turn while they
    // succeed; Selector runs them in turn until one succeeds (a running child goes on running); Parallel ticks every
    // unfinished child each tick, failing as soon as one fails and succeeding once all have; Repeater runs its child
    // again each time it ends; Inverter turns its child's success into failure and back.
    public class Sequence : ParentTask
    {
        public AbortType abortType;
        [NonSerialized] internal int m_index;

        public override void OnStart() => m_index = 0;

        // The status on which it moves on to the next child, and answers once all are done.
        internal virtual TaskStatus Next => TaskStatus.Success;

        internal override TaskStatus Execute()
        {
            if ((abortType == AbortType.Self || abortType == AbortType.Both) && !ConditionsHold(m_index))
            {
                End();
                return TaskStatus.Failure;
            }
            for (; m_index < Children.Count; m_index++)
            {
                var status = Children[m_index].Tick();
                if (status != Next) return status;
            }
            return Next;
        }

        // Whether the conditional tasks among its first children (up to count) all hold.
        internal bool ConditionsHold(int count)
        {
            for (var i = 0; i < count && i < Children.Count && IsConditional(Children[i]); i++)
                if (Children[i].Tick() != TaskStatus.Success) return false;
            return true;
        }

        static bool IsConditional(Task task) => task is Conditional || task is Decorator d && d.Children.Count == 1 && IsConditional(d.Children[0]);
    }

    public class Selector : Sequence
    {
        internal override TaskStatus Next => TaskStatus.Failure;

        internal override TaskStatus Execute()
        {
            for (var branch = 0; branch < m_index && m_index < Children.Count; branch++)
            {
                if (!(Children[branch] is Sequence watched) || (watched.abortType != AbortType.LowerPriority && watched.abortType != AbortType.Both)
                    || !watched.ConditionsHold(watched.Children.Count)) continue;
                Children[m_index].End();
                m_index = branch;
            }
            return base.Execute();
        }
    }

    public class Inverter : Decorator
    {
        internal override TaskStatus Execute()
        {
            var status = base.Execute();
            return status == TaskStatus.Success ? TaskStatus.Failure : status == TaskStatus.Failure ? TaskStatus.Success : status;
        }
    }

    public class Parallel : ParentTask
    {
        [NonSerialized] HashSet<Task> m_done = new HashSet<Task>();

        public override void OnStart() => m_done = new HashSet<Task>();

        internal override TaskStatus Execute()
        {
            foreach (var child in Children)
            {
                if (m_done.Contains(child)) continue;
                var status = child.Tick();
                if (status == TaskStatus.Failure)
                {
                    foreach (var other in Children) other.End();
                    return TaskStatus.Failure;
                }
                if (status == TaskStatus.Success) m_done.Add(child);
            }
            return m_done.Count == Children.Count ? TaskStatus.Success : TaskStatus.Running;
        }
    }

    public class Repeater : Decorator
    {
        internal override TaskStatus Execute()
        {
            if (Children.Count > 0) Children[0].Tick();
            return TaskStatus.Running;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TaskDescriptionAttribute : Attribute
    {
        public TaskDescriptionAttribute(string description) { Description = description; }
        public string Description { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TaskIconAttribute : Attribute
    {
        public TaskIconAttribute(string iconPath) { IconPath = iconPath; }
        public string IconPath { get; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { Tooltip = tooltip; }
        public string Tooltip { get; }
    }
}
