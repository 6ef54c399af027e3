/*
 * Keeps static lists of live units, sorted by faction, plus spawnables and a per-round count of
 * how often each unit type was played. RegisterUnit adds a unit to its faction list and to
 * AllUnits. It then hooks the unit's death, kill and visibility events and forwards them through
 * the static events. Leaving the scene at build index 2 empties every list, resets the counters
 * and drops all event subscribers.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Managers
{
	/// <summary>
	/// Keeps track of all units and spawnables. Can be used to access units in a fast, efficient way.
	/// </summary>
	public static class UnitManager
	{
		public static event System.Action<BaseUnit, bool> UnitVisibilityChanged;

		public static event System.Action<BaseUnit> UnitRegistered;

		public static event System.Action<UnitMetaType> UnitKilled;

		/// <summary>
		/// Filled only through RegisterUnit or RegisterSpawnable and emptied by death handlers,
		/// RemoveUnit or the scene reset; nothing here checks for duplicates.
		/// </summary>
		public static readonly List<BaseUnit> ArmyUnits = new List<BaseUnit>();
		public static readonly List<BaseUnit> MonsterUnits = new List<BaseUnit>();
		public static readonly List<BaseUnit> MinionUnits = new List<BaseUnit>();
		public static readonly List<Weapons.BaseSpawnable> Spawnables = new List<Weapons.BaseSpawnable>();
		public static readonly List<BaseUnit> AllUnits = new List<BaseUnit>();

		// keeps track of total # of times each unit type was played.
		// i.e. if someone dies and respawns the count will be incremented twice
		public static readonly Dictionary<UnitType, int> RoundUnitPlayCounterDictionary = new Dictionary<UnitType, int>();

		static UnitManager()
		{
			SceneManager.activeSceneChanged += OnActiveSceneChanged;

			// setup for dictionary that tracks unit types
			var values = System.Enum.GetValues(typeof(UnitType));

			foreach (UnitType key in values)
			{
				RoundUnitPlayCounterDictionary.Add(key, 0);
			}
		}

		private static void OnActiveSceneChanged(Scene arg0, Scene scene)
		{
			// Only a change away from the scene at build index 2 triggers the reset; any other
			// scene change leaves the lists intact.
			if (arg0.buildIndex != 2)
			{
				return;
			}

			ArmyUnits.Clear();
			MonsterUnits.Clear();
			MinionUnits.Clear();
			Spawnables.Clear();
			AllUnits.Clear();
			ClearUnitPlayCounterDictionary();

			// Clear the events
			UnitVisibilityChanged = null;
			UnitRegistered = null;
			UnitKilled = null;
		}

		public static void RegisterUnit(BaseUnit unit)
		{
			// A null unit is ignored. A unit registered twice is added to the lists twice and gets
			// its handlers attached twice.
			if (unit == null)
			{
				return;
			}

			if (unit.Type.IsMonsterUnitType())
			{
				MonsterUnits.Add(unit);
				unit.Damageable.Died += damageable => { MonsterUnits.Remove(unit); };
			}
			else if (unit.Type.IsArmyUnitType())
			{
				ArmyUnits.Add(unit);
				unit.Damageable.Died += damageable => { ArmyUnits.Remove(unit); };
			}
			else if (unit.Type.IsMinionUnitType())
			{
				MinionUnits.Add(unit);
				unit.Damageable.Died += damageable => { MinionUnits.Remove(unit); };
			}
			else
			{
				Debug.LogWarning("Registered unit with unknown type! " + unit);
			}

			AllUnits.Add(unit);
			// This handler runs on death together with the faction-specific one above; List.Remove
			// returns false when the item is absent, so removing a unit a second time is harmless.
			unit.Damageable.Died += damageable => { RemoveUnit(unit); };
			unit.Damageable.KilledByUnit += OnKilledByUnit;
			unit.UnitVisibilityChanged += OnUnitVisibilityChanged;
			UnitRegistered.SafeInvoke(unit, true);
		}

		private static void OnKilledByUnit(AbilityType abilityType, BaseUnit killerUnit)
		{
			// Reports the side opposite to the killer: an army killer yields Monster, and any
			// other killer yields Army.
			UnitMetaType meta = killerUnit.Type.IsArmyUnitType() ? UnitMetaType.Monster : UnitMetaType.Army;
			UnitKilled.SafeInvoke(meta, true);
		}

		public static void RemoveUnit(BaseUnit unit)
		{
			if (unit.Type.IsMonsterUnitType())
			{
				// The position is recorded before removal, so a monster's last death position
				// stays available after it leaves the list.
				MonsterSpawnManager.LastMonsterDiedPosition = unit.transform.position;
				MonsterUnits.Remove(unit);
			}
			else if (unit.Type.IsArmyUnitType())
			{
				ArmyUnits.Remove(unit);
			}
			else if (unit.Type.IsMinionUnitType())
			{
				MinionUnits.Remove(unit);
			}

			AllUnits.Remove(unit);
		}

		public static void RegisterSpawnable(Weapons.BaseSpawnable spawnable)
		{
			Spawnables.Add(spawnable);
		}

		public static void RemoveSpawnable(Weapons.BaseSpawnable spawnable)
		{
			Spawnables.Remove(spawnable);
		}

		public static void DestroyAllUnits(bool armyOnly = false, bool kill = false)
		{
			Debug.Log("Destroying all units");

			// Scans the scene instead of the lists, so units that were never registered are also
			// affected. With kill true, units die through Damageable; otherwise the player link is
			// cleared and the object is destroyed over the network.
			BaseUnit[] units = Object.FindObjectsOfType<BaseUnit>();

			foreach (BaseUnit unit in units)
			{
				if (armyOnly && !unit.Type.IsArmyUnitType())
				{
					continue;
				}

				if (kill)
				{
					unit.Damageable.Kill(false);
				}
				else
				{
					if (unit.PlayerController != null)
					{
						unit.PlayerController.Unit = null;
					}

					NetworkServer.Destroy(unit.gameObject);
				}
			}
		}

		private static void OnUnitVisibilityChanged(BaseUnit baseUnit, bool isVisible)
		{
			UnitVisibilityChanged.SafeInvoke(baseUnit, isVisible, true);
		}

		public static void IncrementUnitPlayerCounter(UnitType unitType)
		{
			RoundUnitPlayCounterDictionary[unitType] += 1;
		}

		public static void ClearUnitPlayCounterDictionary()
		{
			// Copying the keys first avoids changing the dictionary while enumerating its own key
			// collection, which throws InvalidOperationException.
			foreach (UnitType key in RoundUnitPlayCounterDictionary.Keys.ToList())
			{
				RoundUnitPlayCounterDictionary[key] = 0;
			}
		}
	}
}
