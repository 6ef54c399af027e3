/*
 * Checks whether a living creature stands just ahead of this unit and, if one does, turns the unit
 * toward it and records where it is. The probe capsule's size comes from the unit's
 * CharacterController at awake. The yes/no result passes through the inherited reaction delay
 * before it becomes Success or Failure.
 */
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Utils;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class MonsterBlockedConditional : ReactionConditional
{
    public SharedShort Rotation;
    public BehaviorDesigner.Runtime.SharedQuaternion RealRotation;
    public BehaviorDesigner.Runtime.SharedVector3 BlockerPosition;

    private float _capsuleHeight;
    private float _capsuleRadius;
    private Vector3 _capsuleCenter;

    // After the monster moves to the new adjusted position do we also collide?
    private const int WALK_DISTANCE = 1; //We check if the monster walking so it passes the obstacle. 

    public override void OnAwake()
    {
        base.OnAwake();
        CharacterController characterController = GetComponent<CharacterController>();

        _capsuleHeight = characterController.height;
        // Only the radius is scaled, and only by the x scale; height and centre are used as
        // authored.
        _capsuleRadius = characterController.radius * transform.localScale.x;
        _capsuleCenter = characterController.center;
    }

    public override TaskStatus OnUpdate()
    {
        // The probe centre sits one unit ahead along the actual facing, offset by the controller
        // centre, with its height then forced to zero.
        Vector3 direction = transform.position + _capsuleCenter + RealRotation.Value * Vector3.forward * WALK_DISTANCE;
        direction.y = 0;
        Collider[] collider = PhysicsCastingUtil.CapsuleCast(direction, _capsuleHeight, _capsuleRadius, 570953728);

        if (collider.Length == 0)
        {
            return Reaction(false);
        }

        for (int i = 0; i < collider.Length; i++)
        {
            Damageable monster = collider[i].GetComponent<Damageable>();
            // Hits without a Damageable, dead ones and trigger colliders are skipped; the first
            // remaining hit wins.
            if (monster == null || !monster.IsAlive || collider[i].isTrigger)
            {
                continue;
            }

            Vector3 direction2target = collider[i].transform.position - transform.position;
            // Facing is pointed at the blocker's transform, measured from the unit's own position.
            Rotation.SetValue(direction2target.normalized.AsShortAngle());

            BlockerPosition.SetValue(monster.transform.position);
            return Reaction(true);
        }

        return Reaction(false);
    }

    public override void OnDrawGizmos()
    {
        if (transform == null) return;

        var direction = transform.position + _capsuleCenter + RealRotation.Value * Vector3.forward * WALK_DISTANCE;

        Gizmos.color = Color.magenta;
        // The three spheres mark the capsule's top, middle and bottom in the editor.
        Gizmos.DrawWireSphere(direction + _capsuleHeight * 0.5f * Vector3.up, _capsuleRadius);
        Gizmos.DrawWireSphere(direction, _capsuleRadius);
        Gizmos.DrawWireSphere(direction + _capsuleHeight * 0.5f * Vector3.down, _capsuleRadius);
    }
}
