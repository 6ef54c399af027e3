/*
 * Server-side ability that spawns networked objects at the owner's position, each optionally
 * shifted by a per-index offset, and keeps them in a list. With a nonzero cap, the oldest object
 * is destroyed once the list exceeds the cap, and objects that die are removed through their Died
 * event. Every change in the list's size is reported through SpawnCountChanged as a byte. The
 * counter texts supplied to SetupAbilityCounter show the count passed to UpdateAbilityCounter next
 * to the cap.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Serializer = Assets.Scripts.Serialization.GameResourceSerializationManager;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Abilities
{
	[Skip]
	[JsonObject(MemberSerialization.OptIn)]
	public class SpawnAbility : BaseAbility, ISpawnAbility
	{
		[Tooltip("Maximum number of objects spawned before removing oldest one (0 = infinite amount)")]
		[JsonProperty]
		[Range(0, 20)]
		[SerializeField]
		private int _maxNumberOfObjects;
		public int MaxNumberOfObjects { get { return _maxNumberOfObjects; } }

		[Range(1, 10)]
		[SerializeField]
		private int _activationSpawnCount = 1;

		[SerializeField]
		private SpawnableType _spawnableType;
		public SpawnableType SpawnableType { get { return _spawnableType; } }

		[SerializeField]
		private Vector3[] _spawnPositionsDelta;

		/// <summary>
		/// Spawned objects in creation order. Index 0 is the oldest, which the cap evicts first.
		/// </summary>
		private readonly List<BaseSpawnable> _objectsSpawned = new List<BaseSpawnable>();

		private Text _abilityCounterTextCurrent;
		private Text _abilityCounterTextMax;
	    public event Action<byte> SpawnCountChanged;

	    protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
		{
			if(!isServer)
				return;

			// Each object is initialised with its owner, this ability and the level, and gets its
			// level modifiers, before NetworkServer.Spawn. This setup is therefore in place when
			// the object is spawned over the network.
			for(int i = 0; i < _activationSpawnCount; i++)
			{
				var spawned = Spawn(i);
				if(spawned == null)
					continue;
				spawned.Init(OwningBaseUnit, this);
				spawned.NetworkLevelSyncVar = Level;
				spawned.ApplyLevelModifiers();

				NetworkServer.Spawn(spawned.gameObject);
			}
		}

		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{
		}

		/// <summary>
		/// Example with a cap of 3: the fourth spawn raises the count to 4, so the object at index
		/// 0 is destroyed and removed, leaving 3.
		/// </summary>
		protected virtual BaseSpawnable Spawn(int spawnIndex)
		{
			if(!isServer)
				return null;

			var objectSpawned = Serializer.InstansiateSpawnable(_spawnableType);
			objectSpawned.transform.position = GetSpawnPosition().AsVector3();

			// Offsets apply only to indices the array covers; any extra spawns sit at the base
			// position.
			if(_spawnPositionsDelta.Length > spawnIndex)
				objectSpawned.transform.position += _spawnPositionsDelta[spawnIndex];
			objectSpawned.transform.rotation = Quaternion.identity;

			UnitManager.RegisterSpawnable(objectSpawned);

			var damageable = objectSpawned.GetComponent<Damageable>();
			// Death tracking is attached only when there is a cap. With a cap of 0 the list is
			// never shortened.
			if(damageable != null && _maxNumberOfObjects != 0)
			{
				damageable.Died += a => OnSpawnedObjectDestroyed(objectSpawned);
			}

			_objectsSpawned.Add(objectSpawned);

			if(_maxNumberOfObjects != 0 && _objectsSpawned.Count > _maxNumberOfObjects)
			{
				DestroySpawnedObject(_objectsSpawned[0]);

				_objectsSpawned.RemoveAt(0);
			}

			UpdateSpawnedCount();
			return objectSpawned;
		}

		protected virtual Vector2 GetSpawnPosition()
		{
			return OwningBaseUnit.transform.position.ToVector2();
		}

		/// <summary>
		/// Without an owning unit, activation fails, since spawning reads the owner's position and
		/// passes the owner to Init.
		/// </summary>
		public override bool TryActivate(bool isFirstExecution, PlayerInputCommandInput input = null)
		{
			if(OwningBaseUnit == null)
				return false;

			return base.TryActivate(isFirstExecution, input);
		}

        private void UpdateSpawnedCount()
        {
            // The count is narrowed to a byte for the event.
            SpawnCountChanged.SafeInvoke((byte)_objectsSpawned.Count);
        }

        private void OnSpawnedObjectDestroyed(BaseSpawnable objectSpawned)
        {
            _objectsSpawned.Remove(objectSpawned);
            UpdateSpawnedCount();
        }

        public void SetupAbilityCounter(Text abilityCounterTextCurrent, Text abilityCounterTextMax)
		{
			_abilityCounterTextCurrent = abilityCounterTextCurrent;
			_abilityCounterTextMax = abilityCounterTextMax;

			// Shows 0 until the first count update.
			UpdateAbilityCounter(0);
		}

		public void UpdateAbilityCounter(byte count)
		{
			_abilityCounterTextCurrent.text = count.ToString();
			_abilityCounterTextMax.text = _maxNumberOfObjects.ToString();
		}

		protected virtual void DestroySpawnedObject(BaseSpawnable objectToDestroy)
		{
			NetworkServer.Destroy(objectToDestroy.gameObject);
		}

        private void OnDestroy()
        {
            // Dropping all subscribers releases the references to listeners when the ability is
            // destroyed.
            SpawnCountChanged = null;
        }
    }
}
