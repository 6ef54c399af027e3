/*
 * Emits one bullet casing particle each time the parent ability activates its client effects, and
 * only for the local player's own unit. Start removes the component in several cases: not running
 * as a client, no local unit, a missing prefab or parent ability, or an ability that belongs to
 * another unit. Otherwise it creates the particle system as a child and subscribes to the ability
 * event.
 */
using UnityEngine;
using Assets.Scripts.Abilities;
using Assets.Scripts.Player.Controller;

public class LocalPlayerBulletCasingEmitter : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem _bulletCasingParticleSystemPrefab;

    private BaseAbility _ability;
    private ParticleSystem _particles;

    private void Start()
    {
        if (!WelrenexNetworkManager.IsClient || PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null)
        {
            Destroy(this);
            return;
        }

        if (_bulletCasingParticleSystemPrefab == null)
        {
            Debug.LogWarningFormat("LocalPlayerBulletCasingEmitter _bulletCasingParticleSystemPrefab is null on gameobject '{0}'", name);
			Destroy(this);
			return;
        }

		_ability = GetComponentInParent<BaseAbility>();
		if (_ability == null)
		{
			Debug.LogWarningFormat("LocalPlayerBulletCasingEmitter on non-ability gameobject '{0}'", name);
			Destroy(this);
			return;
		}
		if (_ability.OwningBaseUnit != PlayerControllerClient.Me.Unit)
		{
			Destroy(this);
			return;
		}

		_particles = Instantiate(_bulletCasingParticleSystemPrefab);
        // Parenting with a zeroed local position and rotation and a unit scale makes casings spawn
        // at this emitter's pose.
        _particles.transform.SetParent(transform);
		_particles.transform.localPosition = Vector3.zero;
		_particles.transform.localRotation = Quaternion.identity;
		_particles.transform.localScale = Vector3.one;

		_ability.ActivatedClientEffects += OnActivatedClientEffects;
	}

	private void OnActivatedClientEffects()
	{
		_particles.Emit(1);
	}
}
