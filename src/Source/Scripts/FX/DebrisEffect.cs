/*
 * Scatters a set of debris pieces with a randomized explosion and emits rubble particles wherever
 * a piece reports a collision. After a delay it disables their colliders, sinks the pieces to a
 * fixed world height and hides them. Init records each piece's local pose so ResetObject can
 * restore it. Init runs from Awake and runs again on the first Play, which also sets _isInit, so
 * ResetObject restores nothing until Play has run once. Play subscribes DebrisOnCollided to each
 * piece's Collided event and starts the Cleanup coroutine.
 */
using Assets.Scripts.Utils;
using static Assets.Scripts.Utils.TweenEases;
using UnityEngine;

/// <summary>
///     Debris effect
/// </summary>
public class DebrisEffect : Assets.Scripts.FX.BaseEffect
{
    #region Serialized Fields

    /// <summary>
    /// Every piece needs a Rigidbody, since Play fetches one from each without a null check.
    /// </summary>
    [SerializeField] private Assets.Scripts.FX.DebrisCollisionHandler[] _debris;
    [SerializeField] private float _explosionForce;
    [SerializeField] private float _explosionRadius;
    /// <summary>
    /// Random spread applied as a factor of 1 ± this value, so 0.2 gives factors between 0.8 and
    /// 1.2.
    /// </summary>
    [SerializeField] private float _explosionRandomness = 0.2f;
    [SerializeField] private ParticleSystem _rubbleParticleSystem;
    [SerializeField] private float _cleanupDelay = 5;
    [SerializeField] private float _cleanupTime = 5;
    /// <summary>
    /// World-space Y that every piece sinks to during cleanup.
    /// </summary>
    [SerializeField] private float _cleanupFinalHeight = -1;
    /// <summary>
    /// Particle count emitted at each reported collision point.
    /// </summary>
    [SerializeField] [Tooltip("Number of emissions of debris on collusions")] private int _debrisOnCollidedEmition;

    #endregion

    private bool _isInit;
    private DebrisData[] _debrisDatas;

    #region Unity Lifecycle

    protected override void Awake()
    {
        Init();

        base.Awake();
    }

    private void Init()
    {
        // Init leaves the effect object inactive each time it runs.
        gameObject.SetActive(false);

        // Poses are stored at the same indices as _debris, so both arrays must stay in step.
        _debrisDatas = new DebrisData[_debris.Length];
        for (int i = 0; i < _debris.Length; ++i)
        {
            Transform debris = _debris[i].transform;
            _debrisDatas[i] = new DebrisData {Rotation = debris.localRotation, LocalPosition = debris.localPosition};
        }
    }

    #endregion

    /// <summary>
    ///     The cold distruction effect object has special reset.
    /// </summary>
    protected override void ResetObject()
    {
        if (!_isInit)
        {
            return;
        }

        // Turns the colliders back on after Cleanup disabled them; rigidbodies without a collider
        // are skipped here.
        Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();

        foreach (Rigidbody rigidbody in rigidbodies)
        {
            Collider collider = rigidbody.GetComponent<Collider>();

            if (!collider)
            {
                continue;
            }

            collider.enabled = true;
        }

        for (int i = 0; i < _debris.Length; i++)
        {
            Assets.Scripts.FX.DebrisCollisionHandler debris = _debris[i];
            debris.enabled = true;
            debris.gameObject.SetActive(true);
            debris.transform.localPosition = _debrisDatas[i].LocalPosition;
            debris.transform.localRotation = _debrisDatas[i].Rotation;
        }

        base.ResetObject();
    }

    /// <summary>
    ///     Plays the full destruction effect.
    /// </summary>
    public override void Play()
    {
        // On the first call the flag is set before Init and the recursive Play, so the second pass
        // skips this branch and runs the explosion once.
        if (!_isInit)
        {
            _isInit = true;
            Init();
            Play();
            return;
        }

        base.Play();

        // Each of the three values draws its own factor. With randomness 0.2 and force 100, the
        // force lands between 80 and 120, and the centre moves up to about 1.2 units from this
        // object.
        Vector3 explosionPosition = transform.position + Random.insideUnitSphere * GetExplosionRandomFactor();
        float explosionRadius = _explosionRadius * GetExplosionRandomFactor();
        float explosionForce = _explosionForce * GetExplosionRandomFactor();

        foreach (Assets.Scripts.FX.DebrisCollisionHandler debris in _debris)
        {
            debris.Collided += DebrisOnCollided;
            debris.GetComponent<Rigidbody>().AddExplosionForce(explosionForce, explosionPosition, explosionRadius);
        }

        StartCoroutine(Cleanup());
    }

    private System.Collections.IEnumerator Cleanup()
    {
        yield return new WaitForSeconds(_cleanupDelay);

        // Unlike ResetObject, this assumes every child rigidbody has a Collider.
        Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();
        foreach (Rigidbody rigidbody in rigidbodies)
        {
            rigidbody.GetComponent<Collider>().enabled = false;
        }

        // The sink starts from each piece's world Y as it stands when the delay ends.
        var originalDebrisY = new float[_debris.Length];
        for (int i = 0; i < _debris.Length; ++i)
        {
            originalDebrisY[i] = _debris[i].transform.position.y;
        }

        void ApplyMovementToDebris(float f)
        {
            for (int i = 0; i < _debris.Length; ++i)
            {
                Assets.Scripts.FX.DebrisCollisionHandler debris = _debris[i];
                Vector3 position = debris.transform.position;
                position.y = Mathf.Lerp(originalDebrisY[i], _cleanupFinalHeight, f);
                debris.transform.position = position;
            }
        }

        // The tween runs f from 0 to 1 linearly over _cleanupTime. At f = 0.5 a piece is halfway
        // between its recorded Y and _cleanupFinalHeight, and X and Z are left unchanged.
        yield return FastTween.Tween(0, 1, _cleanupTime, ApplyMovementToDebris, EaseType.linear);

        foreach (Assets.Scripts.FX.DebrisCollisionHandler debris in _debris)
        {
            debris.gameObject.SetActive(false);
        }
    }

    private void DebrisOnCollided(Vector3 position)
    {
        _rubbleParticleSystem.transform.position = position;
        _rubbleParticleSystem.Emit(_debrisOnCollidedEmition);
    }

    /// <summary>
    /// Returns a uniform factor around 1. With randomness 0 it is exactly 1.
    /// </summary>
    private float GetExplosionRandomFactor()
    {
        return 1f + Random.Range(-_explosionRandomness, _explosionRandomness);
    }

    private class DebrisData
    {
        public Quaternion Rotation;
        public Vector3 LocalPosition;
    }
}
