/*
 * Hides army units from a non-army local player while they stand inside a smoke bomb's trigger,
 * and shows them again when they leave or die. When the animator's state-exit behaviour fires, it
 * raises ReadySpreadSmoke with the spread point so listeners can start the smoke. Every hidden
 * unit is kept in a list with a Died subscription, so a dead unit becomes visible again. The list
 * is cleared, with all units made visible, when the object is network-destroyed.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.AnimatorScripts;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

/// <summary>
/// Smoke bomb that will hide units when they enter its collider when spread.
/// </summary>
[Skip]
[JsonObject(MemberSerialization.OptIn)]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Collider))]
public class SmokeBomb : BaseSpawnable
{
    /// <summary>
    /// Raised with this bomb and the world position of _smokeSpreadPoint once the animator state
    /// exit occurs.
    /// </summary>
    public event Action<SmokeBomb, Vector3> ReadySpreadSmoke;

    [Tooltip("Position smoke spreads from")]
    [SerializeField]
    private Transform _smokeSpreadPoint;
    
    private Animator _animator;
    /// <summary>
    /// Units this bomb has hidden; entries are removed on exit or death, and the rest are restored
    /// in Cleanup.
    /// </summary>
    private readonly List<BaseUnit> _hiddenUnits = new List<BaseUnit>();

    protected override void Awake()
    {
        base.Awake();

        _animator = GetComponent<Animator>();
        // GetBehaviour returns the first matching state machine behaviour on the animator
        // controller, or null if there is none, in which case ReadySpreadSmoke is never raised.
        var onExitStateMachineBehaviour = _animator.GetBehaviour<OnExitStateMachineBehaviour>();
        if (onExitStateMachineBehaviour != null)
        {
            onExitStateMachineBehaviour.OnStateExitAction += OnBombDescentFinish;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Removes the same handler so the behaviour no longer points at a destroyed bomb.
        var onExitStateMachineBehaviour = _animator.GetBehaviour<OnExitStateMachineBehaviour>();
        if (onExitStateMachineBehaviour != null)
        {
            onExitStateMachineBehaviour.OnStateExitAction -= OnBombDescentFinish;
        }
    }

    /// <summary>
    /// When the bomb has completed descent, spread the smoke.
    /// </summary>
    private void OnBombDescentFinish(string eventName)
    {
        ReadySpreadSmoke.SafeInvoke(this, _smokeSpreadPoint.position);
    }

    /// <summary>
    /// Makes every unit still tracked visible, so units inside the smoke when the bomb is removed
    /// do not stay hidden.
    /// </summary>
    private void Cleanup()
    {
        foreach (var hiddenUnit in _hiddenUnits)
        {
            hiddenUnit.SetVisibility(true);
        }

        _hiddenUnits.Clear();
    }

    public override void OnNetworkDestroy()
    {
        base.OnNetworkDestroy();
        Cleanup();
    }

    private void OnTriggerEnter(Collider other)
    {
        TrySetVisibility(other, false);
    }

    private void OnTriggerExit(Collider other)
    {
        TrySetVisibility(other, true);
    }

    private void TrySetVisibility(Collider other, bool isVisible)
    {
        // Visibility changes only on clients, only for active colliders, and only when the local
        // player's unit exists and is not an army type.
        if (!isClient
            || !other.gameObject.activeInHierarchy
            || PlayerControllerClient.Me == null
            || PlayerControllerClient.Me.Unit == null
            || PlayerControllerClient.Me.Unit.Type.IsArmyUnitType())
        {
            return;
        }

        var baseUnit = other.GetComponent<BaseUnit>();
        TrySetVisibility(baseUnit, isVisible);
    }

    private void TrySetVisibility(BaseUnit baseUnit, bool isVisible)
    {
        if (baseUnit == null || !baseUnit.Type.IsArmyUnitType())
        {
            return;
        }

        baseUnit.SetVisibility(isVisible);

        // Showing a unit drops it from the list and the Died handler; hiding it adds both, so a
        // later death triggers the visible path.
        if (isVisible)
        {
            _hiddenUnits.Remove(baseUnit);
            baseUnit.Damageable.Died -= HiddenUnitDied;
        }
        else
        {
            _hiddenUnits.Add(baseUnit);
            baseUnit.Damageable.Died += HiddenUnitDied;
        }
    }
    
    private void HiddenUnitDied(Damageable damageable)
    {
        TrySetVisibility(damageable.BaseUnit, true);
    }
}
