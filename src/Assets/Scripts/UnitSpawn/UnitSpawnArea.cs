/*
 * Picks spawn positions at random inside the rectangle covered by a box collider, asking
 * CollisionUtil for a spot with enough free radius against a layer mask chosen once in Setup.
 * BaseUnitSpawn calls Setup before marking the spawn available, and GetSpawnPosition calls
 * InternalGetSpawnPoint afterwards, so the cached size and mask are always set before they are
 * used.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using UnityEngine;
using Rect = UnityEngine.Rect;

namespace Assets.Scripts.UnitSpawn
{
	public class UnitSpawnArea : BaseUnitSpawn
	{
		#region inspector fields

		[Tooltip("The box collider component we use to calculate the spawning rect")]
		[SerializeField]
		private BoxCollider _boxCollider;

		[Tooltip("The collision radius to check available positions against")]
		[SerializeField, Range(0.5f, 10f)]
		private float _collisionRadius;

		[Tooltip("The amount of times to try and find a free random position")]
		[SerializeField, Range(1, 50)]
		private int _maxRandomScanIterations = 10;
		#endregion
		#region private members

		private Vector2 _boundsSize;
		private int _mask;

		#endregion
		#region private methods

		protected override void Setup()
		{
			// The collider's size is cached once here and used for every later lookup; it is read
			// before the collider is disabled on the next line, so these two lines must stay in
			// this order.
			_boundsSize = _boxCollider.bounds.size.ToVector2();
			_boxCollider.enabled = false;
			// Picks one of two fixed masks, depending on whether UnitMetaType differs from its
			// enum's default value.
			_mask = UnitMetaType != default(Types.UnitMetaType) ? 590052096 : 589977856;
		}

		protected override Vector3 InternalGetSpawnPoint()
		{
			// The rect is centred on the transform: with a centre of (10, 4) and a size of (6, 2),
			// the min corner is (7, 3) and the rect spans 7 to 13 and 3 to 5.
			var area = new Rect(Center.ToVector2() - (_boundsSize / 2), _boundsSize);
			var result = CollisionUtil.FindCollisionFreeRandomPosition(area, _collisionRadius, _mask, _maxRandomScanIterations);

			// A null result means no free position was found; the caller then gets Vector3.zero
			// after the error is logged.
			if (result != null)
			{
				return result.Value;
			}

			Debug.LogErrorFormat("UnitSpawnArea was unable to find a valid spawn position ({0} - {1})", GameManager.ClientState, UnitMetaType);
			return Vector3.zero;
		}

		#endregion
	}
}
