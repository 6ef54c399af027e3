/*
 * Conditional comparing two shared floats strictly: Success only when Value is below
 * LessThanValue, so equal values such as 3 and 3 give Failure.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
    public class FloatLessThanConditional : BehaviorDesigner.Runtime.Tasks.Conditional
    {
        public SharedFloat Value;
        public SharedFloat LessThanValue;

        public override TaskStatus OnUpdate()
        {
            return Value.Value < LessThanValue.Value ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}
