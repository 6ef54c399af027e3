/*
 * Marks an ability as firing in the shared IsFiring array. When CheckHit is on, it first casts the
 * ability's physics shape from the unit's pose and fails if no valid enemy would be hit.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Data;
using Assets.Scripts.Weapons;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Assets.Scripts.Utils;

public class SimpleFireAction : UnitAction<BaseUnit>
{
	public SharedInt AbilityIndex;

	public SharedBoolArray IsFiring;

	public SharedBool CheckHit;

	private PhysicsCastData _physicsCastData;
	public override void OnAwake()
	{
		base.OnAwake();

		if(!CheckHit.Value)
		{
			return;
		}

		BaseAbility ability = _unit.Abilities.GetAbilityByIndex(AbilityIndex.Value);
		// Only abilities that carry PhysicsCastData can be hit-checked; any other ability logs an
		// error.
		_physicsCastData = ability.GetComponent<PhysicsCastData>();

		if (_physicsCastData == null)
		{
			Debug.LogError("Can't evaluate " + _unit.Abilities.GetAbilityByIndex(AbilityIndex.Value).Type + " of " + _unit.Type + " - Not a physics cast ability");
			return;
		}
	}

	public override TaskStatus OnUpdate()
	{
		if(CheckHit.Value)
        {
            // The enemy layer mask depends on whether this unit is a monster type.
            LayerMask enemies = _unit.Type.IsMonsterUnitType() ? 643375616 : 16777472;
            var targets = AOEWeaponUtil.GetValidHitDamageables(transform.position, transform.rotation, _physicsCastData, enemies);
            if (targets.Count == 0)
            {
                return TaskStatus.Failure;
            }

        }

        // AbilityIndex must lie inside the array, which has three slots when a reset task built
        // it. The flag stays set until a reset task replaces or clears the array.
        IsFiring.Value[AbilityIndex.Value] = true;
		return TaskStatus.Running;
	}
}
