/*
 * Component that, once StartChecking is called, periodically measures the distance from this
 * object to the nearest monster listed by MonsterSpawnManager and raises MonsterDistanceSampled
 * with it. It skips sampling when nobody is subscribed or no monster exists, and OnDestroy drops
 * all subscribers.
 */
using System;
using UnityEngine;

public class MonsterDistanceChecker : MonoBehaviour
{
    public event Action<float> MonsterDistanceSampled;

    public void StartChecking(float interval)
    {
        // The first check runs after one interval; the string must match the CheckDistance method
        // name.
        InvokeRepeating("CheckDistance", interval, interval);
    }

    private void CheckDistance()
    {
        if (MonsterDistanceSampled == null) return;

        var mainPos = transform.position;
        var currentDistance = float.PositiveInfinity;
        foreach (var monster in MonsterSpawnManager.Instance.GetDeadOrAliveMonsters(true))
        {
            var distance = Vector3.Distance(mainPos, monster.transform.position);
            if (distance < currentDistance)
            {
                currentDistance = distance;
            }
        }

        // Infinity remains only when the monster list was empty.
        if (currentDistance.Equals(float.PositiveInfinity)) return;
        MonsterDistanceSampled.SafeInvoke(currentDistance, true);
    }

    private void OnDestroy()
    {
        MonsterDistanceSampled = null;
    }
}
