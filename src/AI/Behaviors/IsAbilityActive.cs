/*
 * Succeeds while the unit's ability at AbilityIndex is active, fails otherwise.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
    /// <summary>
    /// Checks if Ability is active.
    /// </summary>
    public class IsAbilityActive : Conditional
    {
        #region public members.

        public BehaviorDesigner.Runtime.SharedInt AbilityIndex;

        #endregion

        #region private members.

        private BaseUnit _unit;
        private Abilities.BaseAbility _ability;

        #endregion

        public override void OnAwake()
        {
            base.OnAwake();

            _unit = GetComponent<BaseUnit>();
            // The ability is resolved once here, so changing AbilityIndex after awake has no
            // effect on later updates; a BaseUnit must be on the same object.
            _ability = _unit.Abilities.GetAbilityByIndex(AbilityIndex.Value);
        }

        public override TaskStatus OnUpdate()
        {
            // Read fresh each tick, so the result follows the ability's activation as it changes.
            return !_ability.IsCurrentlyActive ? TaskStatus.Failure : TaskStatus.Success;
        }
    }
}
