/*
 * Orders the helicopter to fire when the nearest monster is within a range that grows with the
 * helicopter's speed. On success it raises IsFiring and turns to face the monster. It can also ask
 * to move against its current velocity. The base range comes once at awake from its hitscan
 * weapon.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using BehaviorDesigner.Runtime;

public class HelicopterFireAction : Action {
    public SharedUnitData Data;
    public SharedBool IsFiring;
    public SharedShort Rotation;
    public SharedFloat VelocityMultiplier;
    public BehaviorDesigner.Runtime.SharedBool ShouldCounterVelocity;
    public BehaviorDesigner.Runtime.SharedVector2 MovementDirection;

    private Helicopter _helicopter;
    private float _fireRange;

    public override void OnAwake()
    {
        base.OnAwake();
        _helicopter = GetComponent<Helicopter>();
        var ability = _helicopter.Abilities.GetAbility<HitscanWeapon>(false);

        _fireRange = Utils.BotUtil.GetBotAbilityRange(ability);
    }

    public override TaskStatus OnUpdate() {
        var monster = AiTools.GetNearestMonster(transform.position, MonsterSpawnManager.Instance.GetDeadOrAliveMonsters(true));

        if (monster == null) {
            return TaskStatus.Failure;
        }

        // Distance uses flattened 2D positions; with range 20, speed 5 and multiplier 2, monsters
        // up to 30 away qualify.
        if (Vector2.Distance(monster.transform.position.ToVector2(), transform.position.ToVector2()) > (_fireRange + (_helicopter.MovementController.Velocity.magnitude * VelocityMultiplier.Value))) {
            return TaskStatus.Failure;
        }

        // IsFiring is only set to true here; failure paths leave it as it was.
        IsFiring.SetValue(true);
        if(ShouldCounterVelocity.Value)
        {
            // Moving opposite to the current velocity is a way to brake while firing.
            MovementDirection.Value = -_helicopter.MovementController.Velocity;
        }

        var dir = (monster.transform.position - transform.position).normalized;

        Rotation.SetValue((int)dir.AsShortAngle());
        return TaskStatus.Success;

    }
}
