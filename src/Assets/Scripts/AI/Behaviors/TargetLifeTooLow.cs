/*
 * Succeeds when the shared target is null or its life ratio is at or below MinLifePercentage; for
 * example, a minimum of 0.3 and a ratio of 0.25 succeeds. It fails when the ratio is higher or the
 * shared variable itself is missing.
 */
using Behavior_Designer.Runtime.Variables;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
	public class TargetLifeTooLow : Conditional
	{
		public SharedDamageable Damageable;

		public SharedFloat MinLifePercentage;

	    private InfluenceMapDirectives _directives;

	    public override TaskStatus OnUpdate()
		{
            if (Damageable == null || (Damageable.Value != null && Damageable.Value.LifeRatio > MinLifePercentage.Value))
            {
                return TaskStatus.Failure;
            }

		    return TaskStatus.Success;
		}
	}
}
