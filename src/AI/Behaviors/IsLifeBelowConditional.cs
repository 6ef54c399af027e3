/*
 * Succeeds while the unit's life ratio is below EscapeLifePercent, and fails otherwise.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
namespace Assets.Scripts.AI.Behaviors
{
    public class IsLifeBelowConditional : Conditional
    {
        #region public members

        public SharedFloat          EscapeLifePercent;

        #endregion

        private BaseUnit _unit;

        public override void OnAwake()
        {
            base.OnAwake();

            _unit = GetComponent<BaseUnit>();
        }

        public override TaskStatus OnUpdate()
        {
            // The comparison is strict, so a threshold of 0.3 with a ratio of exactly 0.3 fails.
            if (_unit.Damageable.LifeRatio < EscapeLifePercent.Value)
            {
                return TaskStatus.Success;
            }
            else
            {
                return TaskStatus.Failure;
            }
        }
    }
}
