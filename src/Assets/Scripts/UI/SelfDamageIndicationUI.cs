/*
 * Drives a damage overlay animator from the local player unit's health. Awake subscribes to the
 * static LocalUnitSpawned event, and each spawn hooks that unit's HealthChanged and Died events.
 * Health below the threshold keeps the overlay on, a loss above it only flashes, and anything else
 * turns the overlay off.
 */
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class SelfDamageIndicationUI : MonoBehaviour
{

    private Animator _damagedAnimator;
    /// <summary>
    /// Parameter hashes are computed once, so each animator call avoids a string lookup.
    /// </summary>
    private readonly int _isDamagedBoolHash = Animator.StringToHash("Damaged");
    private readonly int _flashDamageTrigger = Animator.StringToHash("Flash");

	[Range(0, 1)]
	[SerializeField]
	[Tooltip("Indicates the percentage health, that under which damaged overlay is displayed")]
	private float _damagedOverlayDisplayHealthThreshold = .66f;

    private void Awake()
    {
        _damagedAnimator = GetComponent<Animator>();
        PlayerControllerClient.LocalUnitSpawned += PlayerControllerClientOnLocalUnitSpawned;
    }

    private void PlayerControllerClientOnLocalUnitSpawned()
    {
        PlayerControllerClient.Me.Unit.Damageable.HealthChanged += LocalUnitHealthChanged;
        PlayerControllerClient.Me.Unit.Damageable.Died += LocalUnitDied;
    }

    private void LocalUnitDied(Damageable damageable)
    {
        SetDamagedOverlayVisible(false);
    }

    void SetDamagedOverlayVisible(bool isDamaged)
    {
        if (_damagedAnimator == null)
            return;

        _damagedAnimator.TrySetBool(_isDamagedBoolHash, isDamaged);
    }

    void LocalUnitHealthChanged(Damageable damageable, float lifeDelta)
    {
        if (_damagedAnimator == null)
            return;

        // With a threshold of 0.66, a ratio of 0.5 turns the overlay on. A ratio of 0.8 with a
        // delta of -10 flashes. A ratio of 0.8 with a delta of 0 or more hides the overlay.
        if(damageable.LifeRatio < _damagedOverlayDisplayHealthThreshold)
        {
            SetDamagedOverlayVisible(true);
        }
        else if (lifeDelta < 0)
        {
            _damagedAnimator.TrySetTrigger(_flashDamageTrigger);
        }
        else
        {
            SetDamagedOverlayVisible(false);
        }
    }

    private void OnDestroy()
    {
        // Unsubscribing keeps the static event from calling into a destroyed component.
        PlayerControllerClient.LocalUnitSpawned -= PlayerControllerClientOnLocalUnitSpawned;
    }
}
