/*
 * Networked object placed by an ability, with a type and a synced level. On the server, Init
 * stores the owner and ability and subscribes to the owner's disconnect, so the object is killed
 * or destroyed along with its owner. It then hands off to InternalInit. Pure clients apply the
 * level's attribute modifiers and start its sounds when the object starts there. The level is the
 * one synced value, written by hand under dirty bit 1.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Abilities.Simple_Attributes;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
	[Beebyte.Obfuscator.Skip]
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class BaseSpawnable : NetworkBehaviour, IResource<SpawnableType>
	{
		[JsonProperty]
		[SerializeField]
		private SpawnableType _type;

		public SpawnableType Type
		{
			get { return _type; }
		}

		[SyncVar]
		[HideInInspector]
		public int LevelSyncVar;

		public BaseUnit Owner { get; private set; }
		public BaseAbility BaseAbility { get; private set; }
		public Damageable Damageable { get; private set; }

		[Server]
		public void Init(BaseUnit owner, BaseAbility ability)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.BaseSpawnable::Init(BaseUnit,Assets.Scripts.Abilities.BaseAbility)' called on client");
				return;
			}

			if (owner != null && owner.PlayerController != null && owner.PlayerController.ServerController != null)
			{
				owner.PlayerController.ServerController.Disconnected += OnOwnerDisconnected;
			}

			Owner = owner;
			BaseAbility = ability;

			InternalInit(owner, ability);
		}

		private void OnOwnerDisconnected(PlayerControllerServer disconnectedPlayer)
		{
			// Guards a disconnect callback that reaches an already destroyed object; Unity's
			// overloaded null check is true for destroyed objects.
			if (this == null || transform == null || gameObject == null)
			{
				return;
			}

			// Objects with health die through Damageable; others are removed from the network
			// directly.
			if (Damageable != null)
			{
				Damageable.Kill(false);
			}
			else
			{
				NetworkServer.Destroy(gameObject);
			}
		}

		protected virtual void InternalInit(BaseUnit owner, BaseAbility ability)
		{
		}
        
		public override void OnStartClient()
		{
			base.OnStartClient();

			// Hosts return here, so only pure clients apply modifiers and start sounds at this
			// point.
			if (isServer)
			{
				return;
			}

			ApplyLevelModifiers();

			var abilitySoundHandler = GetComponent<AbilitySoundHandler>();

			if (abilitySoundHandler != null)
			{
				abilitySoundHandler.StartLoopSequence();
				abilitySoundHandler.PlayOneShotClip();
			}
		}

		public void ApplyLevelModifiers()
		{
			var simpleAttributes = GetComponent<SimpleAbilityAttributes>();

			if (simpleAttributes != null)
			{
				simpleAttributes.Apply(LevelSyncVar);
			}

			// update health
			if (Damageable != null)
			{
				// Resets health to StartingLife after the level's attributes are applied.
				Damageable.SetHealth(Damageable.StartingLife);
			}
            
			OnSimpleAttributesApplied();
		}

		protected virtual void OnSimpleAttributesApplied()
		{
		}

		protected virtual void OnDestroy()
		{
			// Unsubscribing here leaves the owner's controller with no handler pointing at a
			// destroyed object.
			UnitManager.RemoveSpawnable(this);

			if (Owner != null && Owner.PlayerController != null && Owner.PlayerController.ServerController != null)
			{
				Owner.PlayerController.ServerController.Disconnected -= OnOwnerDisconnected;
			}
		}

		protected virtual void Awake()
		{
			// Cached in Awake, so Damageable is set before Init, OnStartClient or
			// ApplyLevelModifiers read it.
			Damageable = GetComponent<Damageable>();
		}

		public int NetworkLevelSyncVar
		{
			get { return LevelSyncVar; }
			// Setting through this property marks dirty bit 1 so the level is sent to clients;
			// writing LevelSyncVar directly does not.
			set { SetSyncVar(value, ref LevelSyncVar, 1U); }
		}

		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			if (forceAll)
			{
				// Same layout as the projectile's target: the full value on initial state,
				// otherwise the mask and then the value when bit 1 is set.
				writer.WritePackedUInt32((uint)LevelSyncVar);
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
				writer.WritePackedUInt32((uint)LevelSyncVar);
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
				LevelSyncVar = (int)reader.ReadPackedUInt32();
				return;
			}
			int dirtyBits = (int)reader.ReadPackedUInt32();
			if ((dirtyBits & 1) != 0)
			{
				LevelSyncVar = (int)reader.ReadPackedUInt32();
			}
		}
	}
}
