/*
 * Behavior-tree action that clears the current entry of the ConditionalCounter on the same game
 * object by setting it to null, and always reports Success.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace AI.Behaviors
{
    public class CleanReaction : BehaviorDesigner.Runtime.Tasks.Action
    {
        private ConditionalCounter _counter;

        public override void OnAwake()
        {
            _counter = GetComponent<ConditionalCounter>();
        }

        public override TaskStatus OnUpdate()
        {
            _counter.SetCurrent(null);
            return TaskStatus.Success;
        }
    }
}
