/*
 * Per-object arbiter for reaction delays: it records when each conditional began succeeding and
 * which conditional currently holds. Clear drops the pending start times but keeps the current
 * conditional.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class ConditionalCounter : MonoBehaviour
{
    private Conditional _currentConditional;

    private Dictionary<Conditional, float> _conditionalList = new Dictionary<Conditional, float>();

    public const float DEFAULT_VALUE = -1f;

    public void SetCurrent(Conditional conditional)
    {
        _currentConditional = conditional;
    }

    public bool IsCurrent(Conditional conditional)
    {
        return _currentConditional == conditional;
    }

    public void Add(Conditional conditional)
    {
        // Adding the same conditional again overwrites its start time with the current time.
        _conditionalList[conditional] = Time.time;
    }

    /// <summary>
    /// Returns DEFAULT_VALUE (-1) when the conditional has no recorded start time.
    /// </summary>
    public float Get(Conditional conditional)
    {
        float value;
        if (_conditionalList.TryGetValue(conditional, out value))
        {
            return value;
        }
        else
            return DEFAULT_VALUE;
    }


    public void Remove(Conditional conditional)
    {
        _conditionalList.Remove(conditional);
    }

    public void Clear()
    {
        _conditionalList.Clear();
    }
}
