/*
 * Weapon that creates one projectile per shot. Damage, fire speed, blast radius and the projectile
 * prefab are read through properties that apply a ProjectileWeaponExtension once the owning unit
 * registers one as an ability. FireWeapon decides whether this instance creates a projectile.
 * InstansiateProjectile creates it and calls Fire on it; on the server it also sets up the
 * projectile's connection data with the owner's connection and network-spawns it.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
	[JsonObject(MemberSerialization.OptIn)]
	[Beebyte.Obfuscator.Skip]
	public abstract class BaseProjectileWeapon : BaseWeapon
	{
		[SerializeField]
		private BaseProjectile _projectilePrefab;

		[JsonProperty]
		[SerializeField]
		[Tooltip("Blast radius of the projectile explosion")]
		private float _blastRadius;

		[JsonProperty]
		[Tooltip("What layers should this projectile damage on explosion")]
		[SerializeField]
		private LayerMask _damageLayerMask;

		[JsonProperty]
		[Tooltip("Should we serialize the projectile on client")]
		[SerializeField]
		private bool _shouldClientSerializeProjectile = true;

		// damage falloff
		[JsonProperty]
		[Tooltip("Wheter or not the projectile explosion has damage falloff")]
		[SerializeField]
		[Header("Damage falloff")]
		private bool _hasDamageFalloff = true;
        
		[JsonProperty]
		[Tooltip("Projectile damage falloff curve by distance (0 time = direct hit, 1 = completely at edge of blast")]
		[SerializeField]
		private AnimationCurve _damageFulloffCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);

		protected ProjectileWeaponExtension Extension { get; private set; }

		public override float Damage
		{
			get
			{
				if (Extension != null)
				{
					// Base damage 40 with a multiplier of 1.5 gives 60; fire speed and blast
					// radius scale the same way.
					return base.Damage * Extension.DamageMultiplier;
				}

				return base.Damage;
			}
		}

		public override float FireSpeed
		{
			get
			{
				if (Extension != null)
				{
					return base.FireSpeed * Extension.FireSpeedMultiplier;
				}

				return base.FireSpeed;
			}
		}

		protected bool ShouldClientSerializeProjectile
		{
			get { return _shouldClientSerializeProjectile; }
		}

		public float BlastRadius
		{
			get
			{
				if (Extension != null)
				{
					return _blastRadius * Extension.BlastRadiusMultiplier;
				}

				return _blastRadius;
			}
		}

		public LayerMask DamageLayerMask
		{
			get { return _damageLayerMask; }
		}

		protected BaseProjectile ProjectilePrefab
		{
			get {
				// The extension's prefab replaces the default only when the extension sets one.
				if (Extension != null && Extension.ProjectilePrefab != null)
				{
					return Extension.ProjectilePrefab;
				}

				return _projectilePrefab;
			}
		}

		public AnimationCurve DamageFulloffCurve
		{
			get
			{
				// Null signals no falloff and is passed unchanged to the explosive damage call.
				if (!_hasDamageFalloff)
				{
					return null;
				}

				return _damageFulloffCurve;
			}
		}

		protected override void Start()
		{
			base.Start();

			if (OwningBaseUnit != null)
			{
				OwningBaseUnit.Abilities.AbilityRegisteredHandler(AbilityRegisteredHandler);
			}
		}

		private void AbilityRegisteredHandler(BaseAbility baseAbility, int index)
		{
			// Abilities that are not projectile extensions are ignored; each new extension
			// replaces the previous one.
			var extension = baseAbility as ProjectileWeaponExtension;

			if (extension == null)
			{
				return;
			}

			Extension = extension;
		}

		protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
		{
			if (!isServer && !ShouldClientSerializeProjectile)
			{
				return;
			}

			// Creates a projectile only on the first execution of an input. On a client, it does
			// so only for a unit the local player owns, or for a weapon with no owning unit.
			if (!isFirstExecution || (!isServer && OwningBaseUnit != null && !OwningBaseUnit.IsMine))
			{
				return;
			}

			// Null when the weapon has no owning unit, in which case Fire skips the speed-up time.
			var ownerNetworkConnection = OwningBaseUnit != null ? OwningBaseUnit.NetworkController.GetNetworkConnection() : null;

			InstansiateProjectile(ownerNetworkConnection);
		}

		protected virtual void InstansiateProjectile(NetworkConnection ownerNetworkConnection)
		{
			var projectile = Instantiate(ProjectilePrefab, FirePosition, FireRotation);

			projectile.Fire(this, ownerNetworkConnection, OwningBaseUnit);

			// A client keeps its projectile as a local copy; only the server spawns one on the
			// network.
			if (isServer)
			{
				projectile.GetComponent<NetworkConnectionDataControl>()
					.Setup(true,
						new NetworkConnection[]
						{
							ownerNetworkConnection
						});

				NetworkServer.Spawn(projectile.gameObject);
			}
		}

		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{
			base.ActivateClientEffects(input);
			TryPlaySound(AbilitySoundType.OneShot);
		}
	}
}
