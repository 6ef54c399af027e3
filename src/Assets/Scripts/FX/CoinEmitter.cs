/*
 * A singleton that launches pooled coins from a position toward a target transform, one every
 * delay seconds. EmitCoins starts a coroutine that scales the requested amount by
 * _emitCountMultiplier and stops early once the pool has _maxAliveParticles coins in use. Each
 * coin gets the shared curves plus a randomized rotation speed, arc duration, radius and height
 * before Emit is called. Whether the coins are collectable only changes the magnet threshold they
 * receive.
 */
using System.Collections;
using UnityEngine;

using System;
using Assets.Scripts.Utils.ObjectPool;

public class CoinEmitter : MonoSingleton<CoinEmitter>
{
    [Tooltip("The coin prefab")]
    [SerializeField]
    private EmitableCoin _coinPrefab;
    [Tooltip("The magnetization effect radius")]
    [SerializeField]
    private float _magnetThresholdDistance;
    [Tooltip("The strength of the magnetization force")]
    [SerializeField]
    private float _magnetMagnitude;
    [Tooltip("The base duration of the arcing animation")]
    [SerializeField]
    private float _arcingDuration;
    [Tooltip("The curve describing the y position of the coin over the arcing duration")]
    [SerializeField]
    private AnimationCurve _arcYCurve;
    [Tooltip("The curve describing the x and z position of the coin over the arcing duration")]
    [SerializeField]
    private AnimationCurve _arcRadiusCurve;
    [Tooltip("The strength of the magnetization as a function of distance from the unit")]
    [SerializeField]
    private AnimationCurve _magnetizationCurve;
    [Tooltip("The base outwards radius of the arcing animation")]
    [SerializeField]
    private float _arcingRadius;
    [Tooltip("The base outwards radius of the arcing animation")]
    [SerializeField]
    private float _arcingHeight;

    /// <summary>
    /// Given as MagnetThreshold to non-collectable coins in place of _magnetThresholdDistance.
    /// </summary>
    public const float MAX_MAGNET_THRESHOLD = 1000f;

    [Range(1f, 100f)]
    [Tooltip("Maximum amount of concurrent particles that can be alive")]
    [SerializeField]
    private int _maxAliveParticles = 20;
    [Range(0f, 1f)]
    [Tooltip("The random percent of the arcing animation duration")]
    [SerializeField]
    private float _arcingDurationRandomPercentage = 0.2f;
    [Tooltip("The random percentage of the outwards radius of the arcing animation")]
    [Range(0f, 1f)]
    [SerializeField]
    private float _arcingRadiusRandomPercentage = 0.2f;
    [Tooltip("The random percentage of the outwards radius of the arcing animation")]
    [Range(0f, 1f)]
    [SerializeField]
    private float _arcingHeightRandomPercentage = 0.2f;
    [Tooltip("The base rotation speed of the coin")]
    [SerializeField]
    private float _rotationSpeed = 720;
    [Tooltip("The random percentage of the rotation speed of the coin")]
    [Range(0f, 1f)]
    [SerializeField]
    private float _rotationSpeedRandomPercentage = 0.2f;
    [Tooltip("The duration after which the magnet threshold is raised to max, causing the coin to magnetize from any position")]
    [SerializeField]
    private float _autoMagnetTimeout = 4f;
    [Range(0f, 20f)]
    [Tooltip("The multiplier to apply to the number of emitted coin")]
    [SerializeField]
    private float _emitCountMultiplier = 2.5f;

    private ObjectPool<EmitableCoin> _coinPool;

    protected override void InternalInit()
    {
        _coinPool = ObjectPool<EmitableCoin>.GetOrCreatePool(_coinPrefab, 0);
    }

    protected override void InternalOnDestroy()
    {
    }

    public void EmitCoins(int amount, Vector3 position, Transform target, bool isCollectable, float delay)
    {
        // Emission runs as a coroutine on this singleton, so it halts if this object is
        // deactivated or destroyed.
        StartCoroutine(BeginEmittingCoins(amount, position, target, isCollectable, delay));
    }

    private IEnumerator BeginEmittingCoins(int amount, Vector3 position, Transform target, bool isCollectable, float delay)
    {
        // The product stays a float and the loop runs while the index is below it, so fractions
        // round up. An amount of 3 at 2.5 gives 7.5, which means 8 coins, and an amount of 0 gives
        // none.
        float multipliedAmount = amount * _emitCountMultiplier;
        for (int coinIndex = 0; coinIndex < multipliedAmount; coinIndex++) 
        {
            // Coins still in use from earlier emissions count too. Reaching the cap ends this
            // emission and drops the remaining coins.
            if (_coinPool.UsedInstanceCount >= _maxAliveParticles)
                break;
            EmitableCoin coinToEmit = _coinPool.Get();
            coinToEmit.gameObject.SetActive(false);
            coinToEmit.Target = target;
            coinToEmit.StartPosition = position;
            // Each randomized value is base × (1 + r) with r in [-p, p]: a rotation speed of 720
            // with 0.2 becomes 576 to 864.
            coinToEmit.RotationSpeed = _rotationSpeed * (1 + UnityEngine.Random.Range(-_rotationSpeedRandomPercentage, _rotationSpeedRandomPercentage));
            coinToEmit.ArcRadiusCurve = _arcRadiusCurve;
            coinToEmit.ArcYCurve = _arcYCurve;
            coinToEmit.MagnetizationCurve = _magnetizationCurve;
            coinToEmit.ArcingDuration = _arcingDuration * (1 + UnityEngine.Random.Range(-_arcingDurationRandomPercentage, _arcingDurationRandomPercentage));
            coinToEmit.ArcRadius = _arcingRadius * (1 + UnityEngine.Random.Range(-_arcingRadiusRandomPercentage, _arcingRadiusRandomPercentage));
            coinToEmit.ArcingHeight = _arcingHeight * (1 + UnityEngine.Random.Range(-_arcingHeightRandomPercentage, _arcingHeightRandomPercentage));
            // A random unit-length 2D direction for the coin's outward arc.
            coinToEmit.Direction = UnityEngine.Random.insideUnitCircle.normalized;
            coinToEmit.MagnetThreshold = !isCollectable ? MAX_MAGNET_THRESHOLD : _magnetThresholdDistance;
            coinToEmit.MagnetMagnitude = _magnetMagnitude;
            coinToEmit.Delay = delay;
            coinToEmit.AutoMagnetTimeout = _autoMagnetTimeout;
            coinToEmit.Pool = _coinPool;
            coinToEmit.Emit();
            // Successive coins are spaced by the same delay that each coin also receives.
            yield return new WaitForSeconds(delay);
        }
    }
}
