/*
 * Heals a Damageable on the server by a fixed share of its full life at a steady interval, and
 * pauses that healing for a set window after each hit. One coroutine does the healing; the Damaged
 * handler stops it and starts a wait that restarts it, so repeated hits keep pushing the restart
 * back. Instances that are not on the server remove themselves.
 */
using System.Collections;
using Assets.Scripts.Types;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// the passive health regeneration is deactivated when damage is taken
/// </summary>
[RequireComponent(typeof(Damageable))]
#pragma warning disable 618
[JsonObject(MemberSerialization.OptIn)]
#pragma warning restore 618
public class PassiveHealthRegeneration : NetworkBehaviour
{
    /// <summary>
    /// the time the passive health regeneration should stop for inbetween damageable being damaged
    /// </summary>
    [JsonProperty]
    [Tooltip("The time the passive health regeneration should stop for inbetween damageable being damaged")]
    [SerializeField]
    private float _damageFreeActivationSlidingWindow;

    private Damageable _damageable;
    private BaseUnit _baseUnit;

    [Tooltip("Health regenration time interval between each heal attempt")]
    [JsonProperty]
    [SerializeField]
    private float _healthUpdateTime = 1;

    [Tooltip("Amount of health to heal each heal attempt (in percentage)")]
	[JsonProperty]
	[SerializeField]
	private float _relativeHealAmountPerUpdate = 0.01f;

    public override void OnStartClient()
    {
        base.OnStartClient();
        // components should be removed when not on the server
        if (!isServer)
        {
            // A host is both client and server, so the component survives there.
            Destroy(this);
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        _damageable = GetComponent<Damageable>();
        if (_damageable == null)
        {
            Debug.LogError("Destroying. No damageable found on " + gameObject.name);
            Destroy(this);
            return;
        }

        _baseUnit = GetComponent<BaseUnit>();
        _damageable.Damaged += ActivateDamageFreeActivationSlidingWindow;
        ActivateHealthRegeneration();
    }

    private void ActivateDamageFreeActivationSlidingWindow(Damageable damageable)
    {
        // A window of 0 means hits never pause regeneration; a killing blow is ignored too, and
        // Heal does nothing on a dead Damageable anyway.
        if (_damageFreeActivationSlidingWindow == 0 ||
            !damageable.IsAlive || !this || !this.gameObject || !this.gameObject.activeInHierarchy || !this.transform)
            return;

        // Stops both the running heal loop and any earlier pending wait, so only the latest hit's
        // window counts.
        StopAllCoroutines();
        StartCoroutine(WaitAndReactivate());
    }

    private void ActivateHealthRegeneration()
    {
        StartCoroutine(UpdateHealthRegenration());
    }

    /// <summary>
    /// Forces an update of the health regeneration, to stop any delay from the <see cref="ActivateDamageFreeActivationSlidingWindow"/>
    /// mechanic
    /// </summary>
    public void ForceHealthRegenerationActivation()
    {
        if (!this.gameObject || !this || !this.transform || !this.gameObject.activeInHierarchy ||
            _damageable == null || !_damageable.IsAlive)
            return;

        // Clears the loop or pending wait first so two heal loops never run at once.
        StopAllCoroutines();
        ActivateHealthRegeneration();
    }

    private IEnumerator UpdateHealthRegenration()
    {
        while (true)
        {
            // The first heal comes one full interval after the loop starts, so after a hit,
            // healing resumes after the window plus one interval.
            yield return new WaitForSeconds(_healthUpdateTime);
			if (_baseUnit != null)
			{
				// Example: full life 200, share 0.01 and a regeneration modifier of 1.5 give
				// HealRelative(0.015), healing 3; the share is clamped to 0..1 and the heal never
				// exceeds missing life.
				_damageable.HealRelative(_relativeHealAmountPerUpdate * _baseUnit.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.HealthRegeneration));
			}
			else {
				_damageable.HealRelative(_relativeHealAmountPerUpdate);
			}
        }
    }

    private IEnumerator WaitAndReactivate()
    {
        yield return new WaitForSeconds(_damageFreeActivationSlidingWindow);
        ActivateHealthRegeneration();
    }
}
