/*
 * Keeps the unit roaming around WonderingPoint by handing random nearby positions to Target, which
 * a path-following task presumably consumes. AI setup runs only on the server. The task always
 * returns Running, and new targets are chosen under three conditions: the target is outside the
 * allowed radius, or there is no target while the unit itself is outside it, or the previous
 * target was reached and the delay has passed.
 */
using Assets.Scripts.AI.Behaviors;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class WonderAroundPoint : UnitAction<BaseUnit>
{
    #region public members

    #region shared members.

    public SharedFloat DelayBetweenPathfinding;
    public SharedFloat MaximumDistanceFromWonderingPoint;
    public SharedVector3 WonderingPoint;
    public SharedBool ReachedTargetTrigger;
    public SharedVector3 Target;

    #endregion

    #endregion

    #region private members

    private float _nextWanderTime;

    #endregion

    public override void OnAwake()
    {
        base.OnAwake();

        // Only server should be AI.
        if (!WelrenexNetworkManager.IsServer)
            return;

        // A positive delay makes the first wander immediate; a delay of zero or less sets the
        // timer to infinity, so only leaving the radius triggers a new target.
        _nextWanderTime = DelayBetweenPathfinding.Value > 0 ? 0.0f : float.MaxValue;

        WonderingPoint.SetValue(transform.position);
        // Starting as reached lets the first update pick a target once the timer allows.
        ReachedTargetTrigger.SetValue(true);
    }

    public override TaskStatus OnUpdate()
    {
        // A zero vector means no target, so a real target at the world origin is treated as unset.
        if (Target.Value == default(Vector3) || AiTools.IsInRange(Target.Value, WonderingPoint.Value, MaximumDistanceFromWonderingPoint.Value))
        {
            // Waits when the target is set, or the unit is inside the radius, unless the target
            // was reached and the timer has expired.
            if ((Target.Value != default(Vector3) || AiTools.IsInRange(transform.position, WonderingPoint.Value, MaximumDistanceFromWonderingPoint.Value))
                && !(ReachedTargetTrigger.Value && Time.time >= _nextWanderTime))
            {
                return TaskStatus.Running;
            }
        }

        // The timer restarts on every new target, including those forced by leaving the radius.
        _nextWanderTime = Time.time + DelayBetweenPathfinding.Value;
        ChooseNewTargetPosition();

        return TaskStatus.Running;
    }

    private void ChooseNewTargetPosition()
    {
        Target.SetValue(FindPositionNearWonderingPoint(MaximumDistanceFromWonderingPoint.Value));
        // Cleared so the unit waits for the follower to report arrival before wandering again.
        ReachedTargetTrigger.SetValue(false);
    }

    private Vector3 FindPositionNearWonderingPoint(float randomDistance)
    {
        // Pick a random position on a unit sphere and make it relative to the wondering point.
        var randomPosition = (Random.onUnitSphere * randomDistance);
        // Flattening keeps the point level with WonderingPoint; a distance of 5 and sphere point
        // (0.6,0.8,0) give (3,0,0), so offsets range from 0 to the full distance.
        randomPosition.y = 0.0f;

        var finalPosition = WonderingPoint.Value + randomPosition;

        return finalPosition;
    }
}
