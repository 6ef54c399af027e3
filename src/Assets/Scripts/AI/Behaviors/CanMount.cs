/*
 * Conditional that reports true through Reaction only when the humanoid unit's free-mountable
 * detector currently sees a unit that is free and is not a GatlingTurret.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class CanMount : ReactionConditional
    {
        public override void OnAwake()
        {
            base.OnAwake();

            if (!(_unit is BaseHumanoidUnit))
            {
                Debug.LogWarningFormat("No {0} is found on {1}", typeof(BaseHumanoidUnit), transform.name);
                return;
            }
        }

        public override TaskStatus OnUpdate()
        {
            // A missing unit reports false before any cast is attempted.
            if (_unit == null)
                return Reaction(false);

            var mountableUnit = ((BaseHumanoidUnit)_unit).FreeMountableUnitDetector.CurrentMountableUnit;
            if (mountableUnit == null)
                return Reaction(false);

            // Gatling turrets are excluded outright, whatever their free state.
            if (mountableUnit.Type == MountableUnitType.GatlingTurret || !mountableUnit.IsFree)
                return Reaction(false);

            return Reaction(true);
        }
    }
}
