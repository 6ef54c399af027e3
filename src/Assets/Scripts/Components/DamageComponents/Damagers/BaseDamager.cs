using UnityEngine;

/// <summary>
/// A damager that other damage types will derive.
/// </summary>
public abstract class BaseDamager : MonoBehaviour
{
    [SerializeField]
    protected float _damageAmount;

    [SerializeField]
    protected ParticleSystem _hitEffect;

    /// <summary>
    /// Exposes the inspector-set amount read-only; derived damagers use the protected field
    /// directly.
    /// </summary>
    public float DamageAmount
    {
        get { return _damageAmount; }
    }

    /// <summary>
    /// Applies damage to the unit
    /// </summary>
    /// <param name="unit">Who gets damaged.</param>
    /// <param name="position">Where this comes from.</param>
    /// <param name="layerMask">The layer(s) to be affected.</param>
    public abstract void Damage(Damageable unit, Vector3 position, int layerMask = ~0);
}
