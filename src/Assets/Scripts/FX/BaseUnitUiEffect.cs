/*
 * A base for UI effects bound to a unit. SetUnit stores the unit and then calls OnUnitSet.
 * ClearEffect calls BeforeUnitClear while the unit is still set, then drops the unit. Destroying
 * the effect clears it only if a unit is set.
 */
using UnityEngine;

namespace Assets.Scripts.FX
{
    public abstract class BaseUnitUiEffect : MonoBehaviour
    {
        private BaseUnit _targetUnit;
        protected BaseUnit TargetUnit { get { return _targetUnit; } }

        private void OnDestroy()
        {
            if (_targetUnit != null)
            {
                ClearEffect();
            }
        }

        public void SetUnit(BaseUnit unit)
        {
            _targetUnit = unit;
            OnUnitSet();
        }

        public virtual void ClearEffect()
        {
            BeforeUnitClear();
            _targetUnit = null;
        }

        protected virtual void OnUnitSet()
        {
        }

        protected virtual void BeforeUnitClear()
        {
        }
    }
}
