/*
 * Networked projectile base that carries a shot from launch to explosion. Fire records the weapon,
 * owner and connection, derives a speed-up time from round-trip time and hands off to the
 * subclass's FireProjectile. Explode runs once per instance: clients and local copies hide the
 * object and schedule its removal, the server or the owner's client applies area damage, the
 * server spawns any explosion object and remote effect, and finally the server destroys the
 * networked object. The only synced value is a target vector, written by hand under dirty bit 1.
 */
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
	[RequireComponent(typeof(NetworkConnectionDataControl))]
	public abstract class BaseProjectile : NetworkBehaviour
	{
		[SyncVar]
		protected Vector3 _targetSyncVar;

		protected GameObject ExplosionServerGameobject = null;

		/// <summary>
		/// Latched by DidExplode, so the explosion work runs at most once per instance.
		/// </summary>
		private bool _didExplode;

		[SerializeField]
		protected EffectType _explosionEffectType;

		[Tooltip("Lifetime particle system - detached and stopped when the projectile is destroyed")]
		[SerializeField]
		private ParticleSystem _lifetimeParticleSystem;

		/// <summary>
		/// True when Fire ran on a non-server instance, meaning a client-side copy of the shot.
		/// </summary>
		protected bool _isLocalProjectile;

		[Tooltip("Should any object get spawned on the server on explosion (AoE damager, etc)")]
		[SerializeField]
		private GameObject _explosionServerSpawnPrefab;

		[Tooltip("Explosion position Y is set to this value if it is smaller than it")]
		[SerializeField]
		protected float _minimumExplosionPositionY;

		private const float DETACHED_SYSTEMS_DESTROY_TIME = 5f;

		/// <summary>
		/// Set by Fire to 1.1 times the owner's round-trip time in seconds; 0.1 s RTT gives 0.11.
		/// It stays 0 when there is no owner connection.
		/// </summary>
		protected float SpeedUpTime { get; set; }

		protected BaseUnit BaseUnit { get; private set; }
		protected BaseProjectileWeapon Weapon { get; private set; }
		protected NetworkConnection OwnerNetworkConnection { get; private set; }

		protected ParticleSystem LifetimeParticleSystem
		{
			get { return this._lifetimeParticleSystem; }
		}

		public override void OnNetworkDestroy()
		{
			base.OnNetworkDestroy();

			// Stops and detaches the lifetime particles when the network removes this object on a
			// client.
			HandleExplosionEffects();
		}

		protected virtual void Explode(Collider other = null, bool showExplosionVisualIfNoCollision = true)
		{
			if (DidExplode())
			{
				return;
			}

			ClientVisualFinalization();

			// Without a weapon (Fire never ran) only the client visuals are finalized; no damage,
			// server spawn or network destroy follows.
			if (Weapon == null)
			{
				return;
			}

			var explosionPosition = transform.position;

			// Only an explosion with no collider is clamped to the minimum height; a collision
			// explodes where the projectile is.
			if (other == null)
			{
				explosionPosition = ModifyExplosionPosition(transform.position);
			}

			ExplosionLogic(explosionPosition, Weapon.BlastRadius, Weapon.Damage, Weapon.DamageLayerMask, BaseUnit, Weapon.DamageFulloffCurve);

			var collided = other != null;

			// A collision always shows the visual; otherwise the caller's flag decides.
			var showVisual = collided ? true : showExplosionVisualIfNoCollision;

			HandleExplosionServerSide(explosionPosition, Weapon.BlastRadius, showVisual);

			FinalizeDestruction();
		}

		private Vector3 ModifyExplosionPosition(Vector3 originalPosition)
		{
			// Raises y only: with a minimum of 0.5, a y of -2 becomes 0.5 and a y of 3 stays 3.
			originalPosition.y = Mathf.Max(originalPosition.y, _minimumExplosionPositionY);

			return originalPosition;
		}

		/// <summary>
		/// Test-and-set: the first call marks the projectile exploded and returns false; every
		/// later call returns true.
		/// </summary>
		protected bool DidExplode()
		{
			if (_didExplode)
			{
				return true;
			}
			_didExplode = true;
			return false;
		}

		protected virtual void ClientVisualFinalization()
		{
			// Skipped only on a server instance that is not also a client; hosts, clients and
			// local copies hide the object and destroy it after DETACHED_SYSTEMS_DESTROY_TIME
			// seconds.
			if (!_isLocalProjectile && !isClient)
			{
				return;
			}

			HandleExplosionEffects();
            
			gameObject.SetActive(false);

			Destroy(gameObject, DETACHED_SYSTEMS_DESTROY_TIME);
		}

		protected void ExplosionLogic(Vector3 position, float blastRadius, float damage, LayerMask damageLayerMask, BaseUnit owner, AnimationCurve damageFulloffCurve)
		{
			// Damage is applied on the server, or on a client only for a projectile whose owning
			// unit is the local player's.
			if (!isServer)
			{
				if (BaseUnit == null || !BaseUnit.IsMine)
				{
					return;
				}
			}

			var didHit = DamageManager.ApplyExplosiveDamage(Weapon, position, blastRadius, damage, damageLayerMask, owner, damageFulloffCurve);

			if (didHit)
			{
				Weapon.InvokeWeaponHit();
			}
		}

		protected abstract void FireProjectile();

		public void Fire(BaseProjectileWeapon weapon, NetworkConnection ownerNetworkConnection, BaseUnit ownerBaseUnit)
		{
			// A non-server instance marks itself as a local client copy before the subclass fires
			// it.
			_isLocalProjectile = !isServer;
			Weapon = weapon;
			BaseUnit = ownerBaseUnit;
			OwnerNetworkConnection = ownerNetworkConnection;

			Weapon.InvokeWeaponFired();

			if (ownerNetworkConnection != null)
			{
				SpeedUpTime = NetworkUtil.GetRoundTripTimeInSeconds(OwnerNetworkConnection) * 1.1f;
			}

			FireProjectile();
		}

		[ClientCallback]
		private void HandleExplosionEffects()
		{
			if (!NetworkClient.active)
			{
				return;
			}
            
			// Plasma ball explosions remove the lifetime system at once; other types stop emitting
			// and detach, so existing particles finish before removal 5 s later.
			StopAndDetatchParticleSystem(_lifetimeParticleSystem, _explosionEffectType == EffectType.PlasmaBallExplosion);
		}

		private void StopAndDetatchParticleSystem(ParticleSystem system, bool destroyInstant)
		{
			if (system == null)
			{
				return;
			}

			if (destroyInstant)
			{
				Destroy(system.gameObject);
			}
			else
			{
				system.Stop(true);
				// Unparenting lets the particles outlive the projectile's own deactivation and
				// destruction.
				system.transform.SetParent(null);
				Destroy(system.gameObject, DETACHED_SYSTEMS_DESTROY_TIME);
			}
		}

		protected virtual void HandleExplosionServerSide(Vector3 transformPosition, float blastRadius, bool showVisualExplosion)
		{
			if (!isServer)
			{
				return;
			}

			TrySpawnExplosionGameobject(transformPosition);
            
			if (showVisualExplosion)
			{
				SpawnRemoteEffect(transformPosition, blastRadius);
			}
		}

		protected void FinalizeDestruction()
		{
			if (!isServer)
			{
				return;
			}

			// Deactivated first, so the object takes no further part in the scene while the
			// network removal goes through.
			gameObject.SetActive(false);

			NetworkServer.Destroy(gameObject);
		}

		[Server]
		private void SpawnRemoteEffect(Vector3 transformPosition, float blastRadius)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.BaseProjectile::SpawnRemoteEffect(UnityEngine.Vector3,System.Single)' called on client");
				return;
			}
			if (EffectManager.Instance == null)
			{
				return;
			}

			// Credits the effect to the owning unit's network id, or to a default id when there is
			// no owner.
			var senderId = Weapon && Weapon.OwningBaseUnit ? Weapon.OwningBaseUnit.netId : new NetworkInstanceId();

			EffectManager.Instance.PlayEffectOnClients(_explosionEffectType, transformPosition, blastRadius, 0f, senderId);
		}

		[Server]
		protected virtual void TrySpawnExplosionGameobject(Vector3 transformPosition)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.BaseProjectile::TrySpawnExplosionGameobject(UnityEngine.Vector3)' called on client");
				return;
			}
			if (_explosionServerSpawnPrefab == null)
			{
				return;
			}

			// The prefab is optional. When present, it is bound to the owning unit if it has a
			// PlayerOwnedServerObject. It is network-spawned only if it has a NetworkIdentity;
			// otherwise it exists on the server alone.
			ExplosionServerGameobject = Instantiate(_explosionServerSpawnPrefab, transformPosition, Quaternion.identity);

			var serverObject = ExplosionServerGameobject.GetComponent<Networking.PlayerOwnedServerObject>();

			if (serverObject != null)
			{
				serverObject.Bind(BaseUnit);
			}

			ExplosionServerGameobject.SetActive(true);

			var explosionServerNetworkIdentity = ExplosionServerGameobject.GetComponent<NetworkIdentity>();

			if (explosionServerNetworkIdentity != null)
			{
				NetworkServer.Spawn(ExplosionServerGameobject);
			}
		}

		/// <summary>
		/// On initial sync the vector is written alone. Otherwise the dirty mask is written first,
		/// followed by the vector only if bit 1 is set. The return value tells whether anything
		/// changed.
		/// </summary>
		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			if (forceAll)
			{
				writer.Write(_targetSyncVar);
				return true;
			}
			bool wroteDirtyBits = false;
			if ((syncVarDirtyBits & 1U) != 0U)
			{
				if (!wroteDirtyBits)
				{
					writer.WritePackedUInt32(syncVarDirtyBits);
					wroteDirtyBits = true;
				}
				writer.Write(_targetSyncVar);
			}
			if (!wroteDirtyBits)
			{
				writer.WritePackedUInt32(syncVarDirtyBits);
			}
			return wroteDirtyBits;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			if (initialState)
			{
				_targetSyncVar = reader.ReadVector3();
				return;
			}
			// Reads the mask that OnSerialize wrote; the vector follows only when bit 1 is set, so
			// both methods must keep this same layout.
			int dirtyBits = (int)reader.ReadPackedUInt32();
			if ((dirtyBits & 1) != 0)
			{
				_targetSyncVar = reader.ReadVector3();
			}
		}
	}
}
