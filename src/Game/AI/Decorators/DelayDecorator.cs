/*
 * Decorator that lets its children start only once a delay has passed since the last start, using
 * either a constant or a random delay, and carries the remaining wait across pauses.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

[TaskIcon("{SkinColor}WaitIcon.png")]
[TaskDescription("The delay decorator will make sure that all child tasks are ran once every specified (constant or random) time.")]
public class DelayDecorator : Decorator {
    [BehaviorDesigner.Runtime.Tasks.Tooltip("Constant time to delay the decorated children (Only applicable if random delay is false)")]
    public BehaviorDesigner.Runtime.SharedFloat ConstantDelayTime = 0.1f;
    [BehaviorDesigner.Runtime.Tasks.Tooltip("Should use constant or random delay time")]
    public BehaviorDesigner.Runtime.SharedBool RandomDelay = false;
    [BehaviorDesigner.Runtime.Tasks.Tooltip("Minimum random delay time")]
    public BehaviorDesigner.Runtime.SharedFloat MinimumRandomDelay = 0.1f;
    [BehaviorDesigner.Runtime.Tasks.Tooltip("Maximum random delay time")]
    public BehaviorDesigner.Runtime.SharedFloat MaximumRandomDelay = 0.2f;

    private float _delayTime;
    private float _delayDelta;
    
    public override bool CanExecute() {
        // _delayTime starts at 0, so the first check passes; each pass schedules the next allowed
        // time.
        if (Time.time < _delayTime) 
            return false;
        SetNewDelayTime();
        return true;
    }

    private void SetNewDelayTime() {
        if (RandomDelay.Value) {
            _delayTime = Time.time + Random.Range(MinimumRandomDelay.Value, MaximumRandomDelay.Value);
        } else {
            _delayTime = Time.time + ConstantDelayTime.Value;
        }
    }

    public override void OnPause(bool paused) {
        if (paused)
            _delayDelta = _delayTime - Time.time;
        if (!paused && _delayDelta > 0)
            _delayTime = Time.time + _delayDelta;
        base.OnPause(paused);
    }
}
