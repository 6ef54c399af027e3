/*
 * Carries per-player combat results from server to client. On the server, once the player's unit
 * spawns, it subscribes to that unit's damage events and sums damage per target unit; for monster
 * unit types it also counts units killed and buildings destroyed. The base accumulator then asks
 * whether there is data, writes it and clears it. On the client the message is read back in the
 * order it was written and re-raised through static events.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Player
{
	public class PlayerDamageAccumulator : BasePlayerDataAccumulator
	{
		/// <summary>
		/// Keyed by the damaged unit, so repeated hits on one target merge into one entry.
		/// </summary>
		private readonly Dictionary<BaseUnit, float> _accumelatedUnitDamage = new Dictionary<BaseUnit, float>();
		private byte _unitsKilled;
		private byte _buildingsDestroyed;

		public static event Action<float, GameObject> DamageInflictedClient;
        public static event Action<float, GameObject> DamageInflictedToMonsterClient;
		public static event Action<byte> UnitsKilled;
		public static event Action<byte> BuildingsDestroyed;

		protected override GameNetworkMessageType DataMessageType { get { return GameNetworkMessageType.DamageInflicted; } }

		protected override void ClearEventListeners()
		{
			// Assigning null drops every subscriber of these static events at once.
			DamageInflictedClient = null;
            DamageInflictedToMonsterClient = null;
			UnitsKilled = null;
			BuildingsDestroyed = null;
		}

		protected override void ReadData(NetworkReader reader)
		{
			byte damageCount = reader.ReadByte();
			for (int i = 0; i < damageCount; i++)
			{
				var netId = reader.ReadNetworkId();
				var damage = reader.ReadSingle();
				var gameObject = ClientScene.FindLocalObject(netId);
				// The netId and damage are already read, so skipping here keeps the reader aligned
				// for the next entry.
				if (gameObject == null)
				{
					Debug.LogWarning(string.Format("Received damage inflicted on unit I can't find! (netId: {0})", netId.Value));
					continue;
				}
				DamageInflictedClient.SafeInvoke(damage, gameObject);
                if (gameObject.GetComponent<BaseMonster>() != null)
		            DamageInflictedToMonsterClient.SafeInvoke(damage, gameObject);
			}

			// The kill and building bytes are only written for monster units, so the reader makes
			// the same unit-type check on the local player's unit; without it the stream would be
			// misread.
			if (PlayerControllerClient.Me.Unit == null || !PlayerControllerClient.Me.Unit.Type.IsMonsterUnitType())
				return;

			int killCount = reader.ReadByte();
			if (killCount > 0)
				UnitsKilled.SafeInvoke((byte)killCount);
			int buildingsDestroyed = reader.ReadByte();
            if (buildingsDestroyed > 0)
                BuildingsDestroyed.SafeInvoke((byte)buildingsDestroyed);
		}

		protected override void CleanAccumulatedData()
		{
			_buildingsDestroyed = _unitsKilled = 0;
			_accumelatedUnitDamage.Clear();
		}

		protected override bool HasDataToWrite()
		{
			return _accumelatedUnitDamage.Count > 0 || _unitsKilled > 0 || _buildingsDestroyed > 0;
		}

		protected override void WriteAccumulatedData(NetworkWriter networkWriter)
		{
			networkWriter.Write((byte)_accumelatedUnitDamage.Count);
			foreach (var damage in _accumelatedUnitDamage)
			{
				// Destroyed Unity objects compare equal to null; a zero id and zero damage are
				// still written so the entry count sent above stays correct.
				if (damage.Key == null)
				{
					Debug.LogWarning("Still pointing to null or destroyed unit");
					networkWriter.Write(default(NetworkInstanceId));
					networkWriter.Write(0f);
				}
				else
				{
					networkWriter.Write(damage.Key.netId);
					networkWriter.Write(damage.Value);
				}
			}
			if (Unit.Type.IsMonsterUnitType())
			{
				networkWriter.Write(_unitsKilled);
				networkWriter.Write(_buildingsDestroyed);
			}
		}

		protected override void OnUnitSpawnedServer(PlayerControllerServer player, BaseUnit baseUnit)
		{
			Unit.EventHandler.DamageInflicted += UnitOnDamageInflicted;
			if (Unit.Type.IsMonsterUnitType())
				Unit.EventHandler.DestructionCaused += OnDestructionCaused;
		}

		private void OnDestructionCaused(BaseAbility baseAbility, Damageable destroyedDamageable)
		{
			if (destroyedDamageable.Building != null)
				_buildingsDestroyed++;
			if (destroyedDamageable.BaseUnit != null)
				_unitsKilled++;
		}


		private void UnitOnDamageInflicted(BaseAbility ability, float damageAmount, Damageable damageable, BaseUnit damager)
		{
			if (damageable == null)
				return;
			var unit = damageable.GetComponent<BaseUnit>();
			if (unit == null)
				return;

			// Example: hits of 10 then 5 on one unit leave a single entry of 15.
			if (!_accumelatedUnitDamage.ContainsKey(unit))
				_accumelatedUnitDamage[unit] = damageAmount;
			else {
				_accumelatedUnitDamage[unit] += damageAmount;
			}
		}
	}
}
