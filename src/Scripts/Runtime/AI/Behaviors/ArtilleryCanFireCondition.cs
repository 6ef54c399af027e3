/*
 * Behaviour tree condition. On wake it finds this unit's ability at AbilityIndex and keeps it when
 * it is a tap artillery weapon, logging a warning otherwise. Each update succeeds while that
 * weapon is listening to a tap and fails when it is not.
 */
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Weapons;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class ArtilleryCanFireCondition : Conditional
{
    protected BaseUnit _unit;
    public SharedInt AbilityIndex;
    private ActivatedTapArtilleryProjectileWeapon _artilleryAbility;

    public override void OnAwake()
    {
        _unit = GetComponent<BaseUnit>();

        if (_unit == null)
        {
            UnityEngine.Debug.LogWarningFormat("No BaseUnit is found on {0}", transform.name);
            return;
        }

        var ability = _unit.Abilities.GetAbilityByIndex(AbilityIndex.Value);
        _artilleryAbility = ability as ActivatedTapArtilleryProjectileWeapon;
        if (_artilleryAbility == null)
        {
            UnityEngine.Debug.LogWarningFormat("Ability no. {0} of {1} is not a tap artillery ability ({2})", AbilityIndex.Value, transform.name, ability.GetType());
        }
    }

    public override TaskStatus OnUpdate()
    {
        return _artilleryAbility.IsListeningToTap ? TaskStatus.Success : TaskStatus.Failure;
    }
}
