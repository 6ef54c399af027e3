/*
 * A fixed spawn point: every position it hands out is its own transform position, and it needs no
 * setup.
 */
using UnityEngine;

namespace Assets.Scripts.UnitSpawn
{
	public class UnitSpawnPoint : BaseUnitSpawn
	{
		#region private methods

		protected override Vector3 InternalGetSpawnPoint()
		{
			return Center;
		}

		protected override void Setup()
		{
		}

		#endregion
	}
}
