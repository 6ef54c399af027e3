/*
 * Succeeds while the unit's life is below the last stored snapshot.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors.Mech
{
    public class WasDamaged : Conditional
    {
        public SharedFloat CurrentLifeLastTimeChecked;

        protected BaseUnit _unit;


        public override void OnAwake()
        {
            base.OnAwake();

            _unit = GetComponent<BaseUnit>();

            // Seeding at awake means the first update compares against real life, not the shared
            // default.
            CurrentLifeLastTimeChecked.SetValue(_unit.Damageable.CurrentLife);
        }

        public override TaskStatus OnUpdate()
        {
            // The snapshot is not updated here, so this keeps succeeding until HealthChanged
            // stores a new value.
            if (_unit.Damageable.CurrentLife < CurrentLifeLastTimeChecked.Value)
            {
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
