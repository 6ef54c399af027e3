/*
 * Plays a hit effect near the impact point, then deals the damager's fixed amount to one
 * Damageable.
 */
using Assets.Scripts.Types;
using UnityEngine;

public class SingleUnitBaseDamager : BaseDamager
{
    public override void Damage(Damageable unit, Vector3 position, int layerMask = -1)
    {
        if (_hitEffect != null)
        {
            Vector3 direction = position - transform.position;
            // Places the effect 3 units back from the hit, along the line toward this damager.
            _hitEffect.transform.position = position - direction.normalized * 3;

            _hitEffect.Play(true);
            _hitEffect.transform.parent = null;

            Destroy(_hitEffect.gameObject, 2f);
        }

        if (unit == null)
            return;

        unit.Damage(_damageAmount);
    }
}
