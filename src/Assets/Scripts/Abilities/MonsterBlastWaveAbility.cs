/*
 * A monster ability that blasts everything around the monster, stuns ground units and rings the
 * area with walls. It only acts on the server, and only on the first execution. The blast deals
 * fixed explosive damage at ActualRange from the PhysicsCastData. It stuns each unit found by a
 * lag-compensated area query. It then spawns MonsterWall pieces on a circle of the same radius,
 * spaced so they close the ring with no gap. It has no client effects.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Serialization;
using Assets.Scripts.Types;
using Assets.Scripts.Weapons;
using CobraNewtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Abilities
{
	[JsonObject(MemberSerialization.OptIn), Skip]
	[RequireComponent(typeof(PhysicsCastData))]
	public class MonsterBlastWaveAbility : BaseMonsterAbility
	{
		private PhysicsCastData _physicsCastData;

		[JsonProperty]
		[Tooltip("What collider layers are affected by the blast wave")]
		[SerializeField] private LayerMask _affectedLayers;

		[Range(0, 10)]
		[JsonProperty]
		[SerializeField]
		[Tooltip("How long should ground units be stunned")]
		private float _stunDuration = 1.5f;

		protected override void Start()
		{
			base.Start();
			_physicsCastData = GetComponent<PhysicsCastData>();
		}

		protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
		{
			// Repeated executions, and every non-server instance, do nothing.
			if (!isServer || !isFirstExecution)
			{
				return;
			}

			// Fixed damage of 1000 within ActualRange of the monster, with the monster as the
			// damager.
			DamageManager.ApplyExplosiveDamage(this, OwnerMonster.transform.position, _physicsCastData.ActualRange, 1000, _affectedLayers,
				OwnerMonster);

			// Disregard stamp position logic as the monster attacks itself
			StunGroundUnits(input);
			CreateWallCircle();
		}

		private void StunGroundUnits(PlayerInputCommandInput input)
		{
			List<Damageable> damageables = null;
			// The query runs inside the lag-compensation callback and hands its results out
			// through the closure variable.
			LagCompensateAction(
				input,
				(_) => { 
					// The area query is centred on this ability's transform with no rotation.
					damageables = AOEWeaponUtil.GetValidHitDamageables(
						transform.position, 
						Quaternion.identity, 
						_physicsCastData,
						66048);
					}
			);

			foreach (var damageable in damageables)
			{
				// Damageables with no BaseUnit cannot hold a unit state, so they are skipped.
				if (damageable.BaseUnit == null)
				{
					continue;
				}

				damageable.BaseUnit.StatesHandler.AddUnitState(UnitStateType.Stunned, Type, 0, _stunDuration);
			}
		}

		private void CreateWallCircle()
		{
			var wallPrefab = GameResourceManager.SpawnablesResourceManager.GetPrefab(SpawnableType.MonsterWall);

			// The box size is scaled by the prefab's local scale to get the wall's actual width.
			var wallBoxSize = wallPrefab.GetComponent<BoxCollider>().size;
			wallBoxSize.Scale(wallPrefab.transform.localScale);

			var radiusOfWalls = _physicsCastData.ActualRange;
			var wallEdgeSize = wallBoxSize.x / 2;

			// A wall of half-width w on radius r spans an angle of 2·asin(w/r). For example,
			// half-width 2 on radius 10 gives asin(0.2) ≈ 11.54°, so about 23.07° per wall.
			var wallAngle = Mathf.Asin(wallEdgeSize / radiusOfWalls) * Mathf.Rad2Deg * 2;

			var origin = transform.position;

			var spawnPos = Vector3.zero;

			// Stretch angles between walls so that we don't have leftovers at the end
			var count = Mathf.FloorToInt(360 / wallAngle);
			// Continuing that example, floor(360 / 23.07) = 15 walls, which leave 13.9° over.
			// Spreading that across 15 walls adds 0.93°, so each step is 24° and 15 × 24 = 360.
			var angleErrorToFill = (360 - count * wallAngle) / count;
			wallAngle += angleErrorToFill;

			for (var i = 0; i < count; i++)
			{
				// Angles are measured in the XZ plane from +X, and every wall keeps the origin's
				// height.
				var angle = i * wallAngle * Mathf.Deg2Rad;
				spawnPos.z = origin.z + radiusOfWalls * Mathf.Sin(angle);
				spawnPos.x = origin.x + radiusOfWalls * Mathf.Cos(angle);
				spawnPos.y = origin.y;

				var spawnable = GameResourceSerializationManager.InstansiateSpawnable(SpawnableType.MonsterWall);
				spawnable.transform.position = spawnPos;
				// Each wall is turned to face the centre of the circle.
				spawnable.transform.forward = (origin - spawnPos).normalized;

				// Spawned through the server so that clients receive each wall.
				NetworkServer.Spawn(spawnable.gameObject);
			}
		}

		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{
		}
	}
}
