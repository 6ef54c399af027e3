/*
 * Animates a pooled coin. Emit places it at StartPosition, activates it and starts three
 * coroutines. AnimateArcToFloor fills _arcingOffset. Magnetize adds to _magnetOffset toward
 * Target. AutoMagnet widens MagnetThreshold after a timeout. Each frame Update sets the position
 * to StartPosition plus both offsets, spins the coin with a decaying speed, and returns it to Pool
 * once Target is gone or once the arc is done and the coin is close to Target. Pool must be
 * assigned before the coin is returned.
 */
using System.Collections;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;

/// <summary>
///     A coin that emits when a ground unit dies.
/// </summary>
public class EmitableCoin : PoolableMonoBehaviour<EmitableCoin>, IPoolableObject<EmitableCoin>
{
    public Transform Target;

    public float ArcingDuration;
    public AnimationCurve ArcYCurve;
    public AnimationCurve ArcRadiusCurve;
    public AnimationCurve MagnetizationCurve;

    public float ArcRadius;
    public float ArcingHeight;
    public float MagnetThreshold;
    public float MagnetMagnitude;
    public float Delay;
    public float RotationSpeed;
    public Vector2 Direction;

    public ObjectPool<EmitableCoin> Pool;

    public Vector3 StartPosition;

    public float AutoMagnetTimeout;

    /// <summary>
    /// Distance to Target below which the coin is flagged for removal.
    /// </summary>
    private const float COIN_REMOVAL_DISTANCE = 1f;
    /// <summary>
    /// The spin decays toward this fraction of RotationSpeed.
    /// </summary>
    private const float MIN_ROTATION_SPEED_PERCENTAGE = 0.15f;

    private Vector3 _arcingOffset;
    private Vector3 _magnetOffset;

    private float _relativeTime;
    private float _rotationSpeed;
    private bool _readyToRemove;

    private void Update()
    {
        UpdatePosition();
        UpdateRotation();
        TryRemoveCoin();
    }

    private void UpdateRotation()
    {
        transform.Rotate(Vector3.up, _rotationSpeed * Time.deltaTime);
        // The spin eases 5% per frame toward 15% of RotationSpeed. With RotationSpeed 360 the
        // target is 54, and one frame moves 360 to about 344.7. The rate depends on frame count.
        _rotationSpeed = Mathf.Lerp(_rotationSpeed, RotationSpeed * MIN_ROTATION_SPEED_PERCENTAGE, 0.05f);
    }

    private void UpdatePosition()
    {
        Vector3 finalOffset = StartPosition + _arcingOffset + _magnetOffset;
        // A combined position exactly at the world origin sends the coin back to the pool instead
        // of moving it.
        if (finalOffset.magnitude == 0)
        {
            ReturnToPool();
            return;
        }

        transform.position = finalOffset;
    }

    public void Emit()
    {
        transform.position = StartPosition;

        gameObject.SetActive(true);
        _rotationSpeed = RotationSpeed;

        StartCoroutine(AnimateArcToFloor());
        StartCoroutine(Magnetize());
        StartCoroutine(AutoMagnet(AutoMagnetTimeout));
    }

    private IEnumerator AutoMagnet(float autoMagnetTimeout)
    {
        yield return new WaitForSeconds(autoMagnetTimeout);

        while (true)
        {
            // Each frame the threshold moves 1% of the way toward 1000, so 5 becomes 14.95. This
            // gradually brings a distant Target into magnet range.
            MagnetThreshold = Mathf.Lerp(MagnetThreshold, 1000, 0.01f);
            yield return new WaitForEndOfFrame();
        }
    }

    private void TryRemoveCoin()
    {
        // Removal needs both conditions: the coin is flagged near Target and the arc has finished.
        if (!Target || (_readyToRemove && _relativeTime >= 1))
        {
            ReturnToPool();
        }
    }

    private void ReturnToPool()
    {
        _readyToRemove = false;
        // This also ends the endless Magnetize and AutoMagnet loops.
        StopAllCoroutines();
        gameObject.SetActive(false);
        _relativeTime = 0;
        _arcingOffset = Vector3.zero;
        _magnetOffset = Vector3.zero;

        Pool.Recycle(this);
    }

    private IEnumerator AnimateArcToFloor()
    {
        _relativeTime = 0;
        _arcingOffset = new Vector3();
        while (_relativeTime < 1)
        {
            // Normalized arc progress. An ArcingDuration of 0.5 reaches 1 after about 0.5 s. The
            // 2D Direction maps x to world X and y to world Z.
            _relativeTime += Time.deltaTime / ArcingDuration;
            Vector2 radiusOffset = Direction * ArcRadiusCurve.Evaluate(_relativeTime) * ArcRadius;
            _arcingOffset.x = radiusOffset.x;
            _arcingOffset.z = radiusOffset.y;
            _arcingOffset.y = ArcingHeight * ArcYCurve.Evaluate(_relativeTime);
            yield return new WaitForEndOfFrame();
        }

        // Snaps to the exact landing offset, Direction times ArcRadius at height 0, whatever the
        // curves end on.
        _relativeTime = 1;
        _arcingOffset.x = Direction.x * ArcRadius;
        _arcingOffset.y = 0;
        _arcingOffset.z = Direction.y * ArcRadius;
    }

    private IEnumerator Magnetize()
    {
        while (true)
        {
            // The loop ends when Target is destroyed; TryRemoveCoin then recycles the coin.
            if (!Target)
            {
                break;
            }

            Vector3 magnetVec = Target.position - transform.position;
            if (magnetVec.magnitude > MagnetThreshold)
            {
                yield return new WaitForEndOfFrame();
                continue;
            }

            if (magnetVec.magnitude < COIN_REMOVAL_DISTANCE)
            {
                _readyToRemove = true;
                yield return new WaitForEndOfFrame();
                continue;
            }

            // The pull is scaled by the curve at distance over threshold, in the range 0 to 1. A
            // distance of 2 with threshold 4 samples the curve at 0.5. Multiplying by
            // _relativeTime gives no pull at launch and full pull after landing.
            float curveBasedOffset = MagnetizationCurve.Evaluate(magnetVec.magnitude / MagnetThreshold) *
                                     MagnetMagnitude * Time.deltaTime * _relativeTime;
            _magnetOffset.x += magnetVec.normalized.x * curveBasedOffset;
            _magnetOffset.y += magnetVec.normalized.y * curveBasedOffset;
            _magnetOffset.z += magnetVec.normalized.z * curveBasedOffset;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// No extra reset is done here; ReturnToPool clears this coin's state itself.
    /// </summary>
    protected override void ResetObject() { }
}
