/*
 * Server-only mechanic that removes portals behind the advancing monsters. A coroutine asks
 * MonsterSpawnManager for a monster every _tickUpdateTime seconds. Once that monster is more than
 * _portalDestructionDistanceStart past PortalsManager's cached lowest-x portal, the coroutine
 * kills that portal. TryDestroyLastBlock applies the same kind of test with
 * _scorchedEarthDistanceStart against the first segment block. It then destroys the last block,
 * kills non-monster units at or left of the block's edge and raises BlockDestroyed with the block
 * index.
 */
using System;
using System.Collections;
using Assets.Scripts.Utils;
using Assets.Scripts.World;
using MideRel;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Managers
{
	public class ScorchedEarthManager : NetworkBehaviour
	{
		private static ScorchedEarthManager _instance;
		public static ScorchedEarthManager Instance { get { return _instance; } }

		[SerializeField]
		private float _tickUpdateTime = 1f;

		[SerializeField]
		private float _scorchedEarthDistanceStart = 10;

		[SerializeField]
		private float _portalDestructionDistanceStart = 4;

		public event Action<byte> BlockDestroyed;

		private void Awake()
		{
			if (_instance != null && _instance != this)
			{
				Destroy(this);
				return;
			}

			_instance = this;
		}

		public override void OnStartClient()
		{
			base.OnStartClient();

			if (!isServer)
			{
				Destroy(this);
			}
		}

		public void ActiveScorchedEarth()
		{
			// Stopping first keeps at most one polling loop running when activation is repeated.
			StopAllCoroutines();

			StartCoroutine(UpdateActiveScorchedEarthMonster());
		}

		public void DisableScorchedEarth()
		{
			StopAllCoroutines();
		}

		private IEnumerator UpdateActiveScorchedEarthMonster()
		{
			while (true)
			{
				BaseMonster farthestBehindMonster = MonsterSpawnManager.Instance.GetMostAdvancedMonsterServer();

				TryDestroyLastPortal(farthestBehindMonster);

				yield return new WaitForSeconds(_tickUpdateTime);
			}
		}

		private void TryDestroyLastPortal(BaseMonster farthestBehindMonster)
		{
			Portal cachedClosestPortal = PortalsManager.Instance.CachedClostestPortal;
			if (farthestBehindMonster == null || cachedClosestPortal == null)
			{
				return;
			}

			Vector3 farthestBehindMonsterPosition = farthestBehindMonster.transform.position;
			// With the default distance 4, a monster at x 20 removes a portal at 15 (16 > 15) but
			// not one at 16.
			if (farthestBehindMonsterPosition.x - _portalDestructionDistanceStart <= cachedClosestPortal.transform.position.x)
			{
				return;
			}

			cachedClosestPortal.Building.Damageable.Kill(false);
		}

		private void TryDestroyLastBlock(BaseMonster farthestBehindMonster)
		{
			SegmentManager.Block? firstBlock = SegmentManager.GetFirstBlock();
			if (farthestBehindMonster == null || firstBlock == null)
			{
				return;
			}

			float monsterCurrentPosition = farthestBehindMonster.transform.position.x - _scorchedEarthDistanceStart;
			// Block positions are centers, so a block centered at 0 with width 8 has its right
			// edge at 4. A monster at x 14 with the default distance 10 reaches that edge exactly
			// and triggers destruction.
			float firstBlockRightEdgePosition = firstBlock.Value.Position.x + firstBlock.Value.Width / 2;

			if (monsterCurrentPosition < firstBlockRightEdgePosition)
			{
				return;
			}

			byte lastBlockIndex = SegmentManager.GetLastBlockIndex();
			SegmentManager.DestroyLastBlock();

			TryDestroyUnits(firstBlockRightEdgePosition);

			BlockDestroyed.SafeInvoke(lastBlockIndex);

			Debug.LogFormat("Destroying Block: {0}, Time: {1}", lastBlockIndex, Time.time);
		}

		private void TryDestroyUnits(float firstBlockRightEdgePosition)
		{
			// Scans every active BaseUnit in the scene each time a block is destroyed.
			BaseUnit[] units = FindObjectsOfType<BaseUnit>();

			foreach (BaseUnit unit in units)
			{
				if (unit.Type.IsMonsterUnitType())
				{
					continue;
				}

				if (unit.transform.position.x <= firstBlockRightEdgePosition)
				{
					unit.Damageable.Kill(false);
				}
			}
		}

		private void OnDestroy()
		{
			BlockDestroyed = null;
		}
	}
}
