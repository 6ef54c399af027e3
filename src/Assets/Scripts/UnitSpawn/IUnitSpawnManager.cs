using Assets.Scripts.Units;
using UnityEngine;

namespace Assets.Scripts.UnitSpawn
{
	// Knows the spawn points and areas of the level and where a unit of a type spawns (BaseUnitSpawnManager).
	public interface IUnitSpawnManager
	{
		Vector3? TryGetSpawnCenterPosition(UnitType unitType);

		Vector3 GetSpawnPosition(UnitType unitType, Vector3? predefinedPosition);

		void AddUnitSpawn(BaseUnitSpawn baseUnitSpawn);

		void RemoveUnitSpawn(BaseUnitSpawn baseUnitSpawn);
	}
}
