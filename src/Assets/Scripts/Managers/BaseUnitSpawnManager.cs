/*
 * Abstract singleton base for unit spawn managers: subclasses decide spawn centres and positions
 * per unit type and register spawns, while the base removal method only raises UnitSpawnRemoved,
 * so overrides must call it for listeners to hear of removals.
 */
using Assets.Scripts.UnitSpawn;
using Assets.Scripts.Units;
using System;
using UnityEngine;

namespace Assets.Scripts.Managers
{
	public abstract class BaseUnitSpawnManager : MonoSingleton<BaseUnitSpawnManager>, IUnitSpawnManager
	{
        public event Action UnitSpawnRemoved;

		public abstract Vector3? TryGetSpawnCenterPosition(UnitType unitType);

		public abstract Vector3 GetSpawnPosition(UnitType unitType, Vector3? predefinedPosition = null);

		public abstract void AddUnitSpawn(BaseUnitSpawn baseUnitSpawn);

		public virtual void RemoveUnitSpawn(BaseUnitSpawn baseUnitSpawn)
		{
            UnitSpawnRemoved.SafeInvoke();
		}
	}
}
