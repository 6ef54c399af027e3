/*
 * Flies a fired artillery projectile from its spawn point to _targetSyncVar over a computed flight
 * time, then explodes it. FireProjectile copies speed, minimum travel time and target from the
 * weapon into synced fields and starts ArtilleryMovement. Other clients start the same coroutine
 * from OnStartClient with the synced values. The flight either follows a spherical arc or goes out
 * of orbit: it rises, hides, reappears above the target and drops. On clients a tell ring marks
 * the target, for the whole flight for the owner and for the last _tellTime seconds for
 * monster-unit viewers.
 */
using System.Collections;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

public class ArtilleryProjectile : BaseProjectile
{
    /// <summary>
    /// Synced so remote clients compute the same flight time as the firing side.
    /// </summary>
    [SyncVar]
    private float _speedSyncVar;
    [SyncVar]
    private float _minimumTimeOfTravel;
    /// <summary>
    /// Lets OnStartClient skip a second movement coroutine on the instance that already fired.
    /// </summary>
    private bool _wasFired;

    [SerializeField]
    [Tooltip("How long it takes the projectile to visually go \"out of orbit\", slerp amount turning to the distance up we should travel. 0 means it moves fully spherically.")]
    [Range(0.0f, 1.0f)]
    private float _visibleTime;

    [SerializeField]
    protected TellRing _tellRing;

    [SerializeField]
    [Tooltip("The tell indication time for this projectile. 0 if should not have tell")]
    protected float _tellTime;

    [SerializeField]
    protected float _slerpAmount = 10;

    public override void OnStartClient()
    {
        base.OnStartClient();

        if (!_wasFired)
        {
            StartCoroutine(ArtilleryMovement());
        }
    }

    protected void SetupTellRing(float duration, float delay)
    {
        // The ring is unparented so it stays at the target while the projectile moves, and it is
        // laid flat by the 90 degree X rotation.
        _tellRing.transform.SetParent(null);
        _tellRing.transform.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
        _tellRing.Animate(_targetSyncVar, duration, delay);
    }

    private IEnumerator ArtilleryMovement()
    {
        Vector3 startPosition = transform.position;
        Vector3 delta = _targetSyncVar - startPosition;
        // Targets more than 1000 units away explode immediately instead of flying.
        if (delta.magnitude > 1000)
        {
            Debug.LogWarning($"Got artillery fire target: {delta}. Exploding.", gameObject);
            Explode(null, true);
            yield break;
        }

        // Example: distance 30, speed 10, SpeedUpTime 0.5 and minimum 1 give 3 - 0.5 + 1 = 3.5
        // seconds. A speed of 0 with a nonzero distance gives infinity, which explodes immediately
        // below.
        float flightTime = delta.magnitude / _speedSyncVar - SpeedUpTime + _minimumTimeOfTravel;
        if (float.IsPositiveInfinity(flightTime))
        {
            Debug.LogWarning($"Artillery fire with positive infinity time to target.", gameObject);
            Explode(null, true);
            yield break;
        }

        if (WelrenexNetworkManager.IsClient && _tellRing)
        {
            if (BaseUnit && BaseUnit.IsMine)
            {
                SetupTellRing(flightTime, 0);
            }
            else if (Assets.Scripts.Player.Controller.PlayerControllerClient.Me && Assets.Scripts.Player.Controller.PlayerControllerClient.Me.Unit && Assets.Scripts.Player.Controller.PlayerControllerClient.Me.Unit.Type.IsMonsterUnitType())
            {
                // For monster-unit viewers the ring starts late. A 3.5 s flight with a 1 s tell
                // waits 2.5 s and then animates for 1 s.
                if (_tellTime > 0)
                {
                    SetupTellRing(_tellTime, flightTime - _tellTime);
                }
                else
                {
                    _tellRing.gameObject.SetActive(false);
                }
            }
            else
            {
                _tellRing.gameObject.SetActive(false);
            }
        }
        // An exact 0 selects the spherical arc; any other value uses the out-of-orbit path.
        if (_visibleTime.Equals(0))
        {
            yield return TweenSpherically(flightTime);
        }
        else
        {
            yield return TweenOutOfOrbit(flightTime, delta);
        }

        Explode(null, true);
    }

    private IEnumerator TweenOutOfOrbit(float flightTime, Vector3 targetDelta)
    {

        // The rise goes _slerpAmount up and 5 units along the direction to the target, over
        // _visibleTime seconds.
        Vector3 flyUpTarget = transform.position + Vector3.up * _slerpAmount + targetDelta.normalized * 5;

        Vector3 flyDelta = flyUpTarget - transform.position;
        transform.forward = flyDelta.normalized;
        yield return FastTween.Tween(transform.position, flyUpTarget, _visibleTime, 
            progress =>
            {
                transform.position = progress;
            });


        // The fall mirrors the rise: it starts _slerpAmount above the target and 5 units back
        // along the approach.
        Vector3 flyDownStartPosition = _targetSyncVar + Vector3.up * _slerpAmount - targetDelta.normalized * 5;
        if (LifetimeParticleSystem != null)
        {
            LifetimeParticleSystem.Stop(true);
        }
        transform.position = flyDownStartPosition;
        // Only active renderers are collected. They and the lifetime particles are hidden while
        // the projectile waits unseen.
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(false);
        foreach (Renderer renderer in renderers)
        {
            renderer.enabled = false;
        }
        // The wait fills the flight time minus both visible legs. A 3.5 s flight with _visibleTime
        // 0.5 waits 2.5 s.
        yield return new WaitForSeconds(flightTime - _visibleTime * 2);

        foreach (Renderer renderer in renderers)
        {
            renderer.enabled = true;
        }
        if (LifetimeParticleSystem != null)
        {
            LifetimeParticleSystem.Play(true);
        }

        flyDelta = _targetSyncVar - flyDownStartPosition;
        transform.forward = flyDelta;
        yield return FastTween.Tween(flyDownStartPosition, _targetSyncVar, _visibleTime,
            progress =>
            {
                transform.position = progress;
            });
    }

    protected virtual IEnumerator TweenSpherically(float flightTime)
    {
        Vector3 startPosition = transform.position;
        Vector3 target = _targetSyncVar;

        // The arc is slerped around a centre below the midpoint, so the path bows upward. A start
        // at (0,0,0), a target at (20,0,0) and _slerpAmount 10 put the centre at (10,-10,0).
        Vector3 center = (startPosition + target) * 0.5F + Vector3.down * _slerpAmount;

        startPosition = startPosition - center;
        target = target - center;

        yield return FastTween.Tween(0, 1, flightTime,
                    progress => ProjectileTweenProgress(progress, startPosition, target, center));
    }

    protected virtual void ProjectileTweenProgress(float progress, Vector3 startPosition, Vector3 target, Vector3 center)
    {
        // Progress past 1 is ignored, so the last frame leaves the projectile on the target.
        if (progress > 1)
            return;

        Vector3 nextPosition = Vector3.Slerp(startPosition, target, progress) + center;

        // A NaN position skips that frame rather than moving the transform.
        if (float.IsNaN(nextPosition.x) || float.IsNaN(nextPosition.y) || float.IsNaN(nextPosition.z))
        {
            Debug.LogWarningFormat("Encountered a Non-number while calculating Artillery Projectile tween position for unit {0}", Weapon.OwningBaseUnit);
            return;
        }

        transform.position = nextPosition;

        // Orientation is updated only where the projectile is seen. It looks ahead by
        // NetworkDeltaTime in progress units to face along the arc.
        if (isClient || !isServer)
        {
            Vector3 nextNextPosition = Vector3.Slerp(startPosition, target, progress + WelrenexNetworkManager.NetworkDeltaTime) + center;
            if (progress < 1)
                transform.forward = (nextNextPosition - nextPosition).normalized;
        }
    }

    /// <summary>
    /// Applies the same per-step arc update as ProjectileTweenProgress, for callers that pass
    /// start, target and centre themselves.
    /// </summary>
    protected virtual IEnumerator TweenProjectile(float flightTime, Vector3 startPosition, Vector3 target, Vector3 center)
    {
        yield return FastTween.Tween(0, 1, flightTime,
                    progress =>
                    {
                        if (progress > 1)
                            return;

                        Vector3 nextPosition = Vector3.Slerp(startPosition, target, progress) + center;
                        if (float.IsNaN(nextPosition.x) || float.IsNaN(nextPosition.y) || float.IsNaN(nextPosition.z))
                        {
                            Debug.Log("Artillery NaN!!!");
                            return;
                        }

                        transform.position = nextPosition;

                        if (isClient || !isServer)
                        {
                            Vector3 nextNextPosition = Vector3.Slerp(startPosition, target, progress + WelrenexNetworkManager.NetworkDeltaTime) + center;
                            if (progress < 1)
                                transform.forward = (nextNextPosition - nextPosition).normalized;
                        }
                    });
    }

    protected override void FireProjectile()
    {
        ArtilleryProjectileWeapon artilleryProjectileWeapon = Weapon as ArtilleryProjectileWeapon;
        // Only an ArtilleryProjectileWeapon supplies the aim point and minimum travel time, so any
        // other weapon destroys the projectile.
        if (artilleryProjectileWeapon == null)
        {
            Debug.LogError("Artillery projectile spawned from non-artillery weapon!");
            Object.Destroy(gameObject);
            return;
        }

        _wasFired = true;
        _speedSyncVar = Weapon.FireSpeed;
        _minimumTimeOfTravel = artilleryProjectileWeapon.MinimumFireTimeOfTravel;
        _targetSyncVar = artilleryProjectileWeapon.AimPosition;
        StartCoroutine(ArtilleryMovement());
    }

    /// <summary>
    /// The tell ring was unparented, so it must be destroyed separately with the projectile.
    /// </summary>
    public override void OnNetworkDestroy()
    {
        base.OnNetworkDestroy();
        if (_tellRing != null)
        {
            Destroy(_tellRing.gameObject);
        }
    }
}
