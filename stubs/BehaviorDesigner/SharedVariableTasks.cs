// Stand-in for Behavior Designer's basic shared-variable tasks (BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables;
// the asset is not rebuilt), as a tree's asset names them: compare an int variable with a value, set one.
namespace BehaviorDesigner.Runtime.Tasks.Basic.SharedVariables
{
    public class CompareSharedInt : Conditional
    {
        public SharedInt variable;
        public SharedInt compareTo;

        public override TaskStatus OnUpdate() => variable.Value == compareTo.Value ? TaskStatus.Success : TaskStatus.Failure;
    }

    public class SetSharedInt : Action
    {
        public SharedInt targetValue;
        public SharedInt targetVariable;

        public override TaskStatus OnUpdate()
        {
            targetVariable.Value = targetValue.Value;
            return TaskStatus.Success;
        }
    }
}
