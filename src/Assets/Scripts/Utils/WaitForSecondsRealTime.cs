using UnityEngine;

// Global namespace, as its callers name it (no own namespace is seen by all of them).
// Waits the given seconds of real time, whatever Time.timeScale is.
public class WaitForSecondsRealTime : CustomYieldInstruction
{
    private readonly float _waitUntil;

    public WaitForSecondsRealTime(float seconds)
    {
        _waitUntil = Time.realtimeSinceStartup + seconds;
    }

    public override bool keepWaiting
    {
        get { return Time.realtimeSinceStartup < _waitUntil; }
    }
}
