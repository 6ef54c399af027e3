/*
 * Base action that caches the unit component of type TUnitType at awake. If the component is
 * absent, it logs a warning and _unit stays null. Subclasses call base.OnAwake before using the
 * unit.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class UnitAction<TUnitType> : Action where TUnitType: BaseUnit
    {
        protected TUnitType _unit;

        public override void OnAwake()
        {
            _unit = GetComponent<TUnitType>();

            if (_unit == null)
            {
                Debug.LogWarningFormat("No {0} is found on {1}", typeof(TUnitType), transform.name);
                return;
            }
        }
    }
}
