/*
 * Fires the ability at AbilityIndex when it is off cooldown and the nearest monster or minion is
 * at least MinDistance away. It returns Failure when the cooldown is not ready, when there is no
 * monster, or when the monster is too close. Firing is requested by setting the matching IsFiring
 * entry, which this task only ever sets to true.
 */
using Assets.Scripts.AI.Behaviors;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

/// <summary>
/// Activate ability after checking if target is out of range.
/// </summary>
public class ActivateAbilityWhenOutOfRange : Action
{
    #region public members.

    public SharedUnitData Data;
    public SharedInt AbilityIndex;
    public SharedBoolArray IsFiring;
    public SharedFloat MinDistance;

    #endregion

    private BaseUnit _unit;

    public override void OnAwake()
    {
        base.OnAwake();

        _unit = GetComponent<BaseUnit>();
    }

    public override TaskStatus OnUpdate()
    {
        if (!_unit.Abilities.GetAbilityByIndex(AbilityIndex.Value).Cooldown.IsReady)
        {
            return TaskStatus.Failure;
        }
        // Candidates come from the spawn manager's list, and the nearest is measured from this
        // transform.
        var monster = AiTools.GetNearestMonsterOrMinion(transform.position, MonsterSpawnManager.Instance.GetDeadOrAliveMonsters(true));
        if (monster == null)
        {
            return TaskStatus.Failure;
        }

        float distance = Vector3.Distance(monster.transform.position, transform.position);
        // Inclusive, so with MinDistance 8 a monster exactly 8 away triggers firing.
        if (distance >= MinDistance.Value)
        {
            // IsFiring must hold at least AbilityIndex + 1 entries.
            IsFiring.Value[AbilityIndex.Value] = true;
            return TaskStatus.Success;
        }
        else
        {
            return TaskStatus.Failure;
        }
    }
}
