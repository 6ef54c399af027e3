/*
 * Base for server-side components that turn unit events into score. Subclasses call
 * base.OnStartServer first so Unit is set, then subscribe to that unit's events and call
 * IncreaseScore. IncreaseScore raises events that the UnitScoreManager on the same object relays
 * to the owning player. On clients that are not also the server, the component removes itself.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Score;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(UnitScoreManager))]
public abstract class BaseScoreHandler : NetworkBehaviour
{
    public event Action<ScoreGainType, float, uint> ScoreIncreased;
    public event Action<BaseAbility, float> AbilityScoreIncreased;

    protected BaseUnit Unit { get; private set; }

    public override void OnStartServer()
    {
        base.OnStartServer();
        Unit = GetComponent<BaseUnit>();
    }

    protected void IncreaseScore(ScoreGainType scoreGainType, float amount, BaseAbility baseAbility = null, uint targetNetId = 0)
    {
        // ScoreIncreased fires for every gain, while AbilityScoreIncreased fires only when an
        // ability is passed in; a target id of 0 means no target.
        ScoreIncreased.SafeInvoke(scoreGainType, amount, targetNetId);

        if (baseAbility != null)
        {
            AbilityScoreIncreased.SafeInvoke(baseAbility, amount);
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        if (!isServer)
        {
            Destroy(this);
        }
    }
}
