using System.Collections;
using Assets.Scripts.Utils;
using UnityEngine;

/// <summary>
/// Pooled bullet trail that moves a renderer from a start point to a target at a fixed speed, hides
/// it, waits briefly, and returns itself to the pool. Per-instance size and speed are randomised
/// once in Awake; Fire then picks a remote or local material and scale on every shot.
/// </summary>
public class BulletTrail : Assets.Scripts.BaseBulletTrail
{
    [Tooltip("The renderer for this bullet trail")]
    [SerializeField]
    private Renderer _bulletRenderer;

    [SerializeField]
    private float _animationSpeed = 25f;

    [Range(0.1f, 3f)]
    [SerializeField]
    private float _recycleTime = 0.1f;

    [Range(0f, 1f)]
    [SerializeField]
    private float _sizeDifference = 0.3f;

    private Vector3 _baseScale;

    /// <summary>
    /// Whatever renderer was assigned in the inspector is replaced by the first child MeshRenderer;
    /// if none is found, the object destroys itself and skips randomisation.
    /// </summary>
    private void Awake()
    {
        _baseScale = transform.localScale;
        _bulletRenderer = GetComponentInChildren<MeshRenderer>();
        if (!_bulletRenderer)
        {
            Debug.LogError("Failed to find bullet renderer!");
            Destroy(gameObject);
            return;
        }

        TryHandleSizeDifference();
    }

    /// <summary>
    /// With the default 0.3, a Y scale of 1 becomes a random value from 0.7 to 1.3, and speed 25
    /// becomes 17.5 to 32.5; the two draws are independent, and they happen once per instance, not
    /// per shot.
    /// </summary>
    private void TryHandleSizeDifference()
    {
        if (_sizeDifference.Equals(0f)) return;

        var scale = _bulletRenderer.transform.localScale;
        scale.y = Random.Range(scale.y * (1f - _sizeDifference), scale.y * (1f + _sizeDifference));
        _animationSpeed = Random.Range(_animationSpeed * (1f - _sizeDifference), _animationSpeed * (1f + _sizeDifference));
        _bulletRenderer.transform.localScale = scale;
    }

    public override void Fire(Vector3 start, Vector3 target, bool isRemoteProjectile)
    {
        StartCoroutine(FireInternal(start, target, isRemoteProjectile));
    }

	/// <summary>
	/// Runs as a coroutine, so Fire needs the object to be active.
	/// </summary>
	public IEnumerator FireInternal(Vector3 start, Vector3 target, bool isRemoteProjectile)
	{
	    _bulletRenderer.enabled = true;
	    // Scale is reset from the cached base because pooled objects are reused; without it the
	    // remote multiplier would compound on each remote shot.
	    transform.localScale = _baseScale;

	    Material material;
	    if (isRemoteProjectile)
	    {
	        transform.localScale *= EffectManager.Instance.RemoteEffectScaleMultiplier;    
            material = EffectManager.Instance.RemoteBulletMaterial;
	    }
        else
	    {
	        material = EffectManager.Instance.LocalBulletMaterial;
	    }

		_bulletRenderer.sharedMaterial = material;

	    var delta = target - start;
        var direction = delta.normalized;
        var offsetStart = start + direction * 0.5f;
		transform.position = offsetStart;
        transform.forward = direction;
		var distance = delta.magnitude;

		// Tween time is distance over speed: 50 units at speed 25 takes 2 seconds.
		yield return FastTween.Tween(start, target, distance / _animationSpeed, vector3 => transform.position = vector3);

		_bulletRenderer.enabled = false;

		// The trail stays hidden for the recycle time before Recycle returns it to the pool.
		yield return new WaitForSeconds(_recycleTime);

		Recycle();
	}

    protected override void ResetObject() { }
}
