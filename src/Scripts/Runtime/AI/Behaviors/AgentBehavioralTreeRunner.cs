/*
 * Ticks this object's required BehaviorManager once per physics step, after Start caches it.
 */
using BehaviorDesigner.Runtime;
using UnityEngine;

[RequireComponent(typeof(BehaviorManager))]
public class AgentBehavioralTreeRunner : MonoBehaviour
{
    private BehaviorManager _manager;

    private void Start()
    {
        _manager = GetComponent<BehaviorManager>();
    }

    public void FixedUpdate()
    {
        _manager.Tick();
    }
}
