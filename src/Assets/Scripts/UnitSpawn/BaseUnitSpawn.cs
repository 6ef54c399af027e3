using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using UnityEngine;
using UnitSpawnLogicType = global::Types.UnitSpawnLogicType;

namespace Assets.Scripts.UnitSpawn
{
	/// <summary>
	/// Base for spawn objects that register with BaseUnitSpawnManager. Subclasses supply the
	/// one-time setup and the actual position.
	/// </summary>
	public abstract class BaseUnitSpawn : MonoBehaviour
	{
		#region inspector fields
		[Tooltip("Determines the unit spawn logic type")]
		[SerializeField]
		private UnitSpawnLogicType _unitSpawnLogicType;

		[Tooltip("Determines who this spawn object belongs to Monster/Army")]
		[SerializeField]
		private UnitMetaType _unitMetaType;

		[Tooltip("Determines whether this spawn can be used more than once")]
		[SerializeField]
		private bool _isResusable;

		#endregion
		#region public properties

		public UnitSpawnLogicType UnitSpawnLogicType { get { return _unitSpawnLogicType; } }

		public UnitMetaType UnitMetaType { get { return _unitMetaType; } }

		public bool IsSpawnAvailable { get; private set; }

		public Vector3 Center { get { return transform.position; } }

		#endregion
		#region private methods

		// ReSharper disable once UnusedMember.Local
		private void Start()
		{
			// Without the manager this spawn could never be registered or handed out, so the whole
			// object is removed.
			if (BaseUnitSpawnManager.instance == null)
			{
				Debug.LogError("BaseUnitSpawnManager.instance does exist, destroying", gameObject);
				Destroy(gameObject);
				return;
			}

			// Setup runs before the spawn is marked available and registered, so the manager never
			// sees a spawn whose subclass state is unset.
			Setup();
			IsSpawnAvailable = true;
			BaseUnitSpawnManager.instance.AddUnitSpawn(this);
		}

		private void OnDestroy()
		{
			// The manager may already be gone when this is destroyed, hence the check.
			if (BaseUnitSpawnManager.instance != null)
			{
				BaseUnitSpawnManager.instance.RemoveUnitSpawn(this);
			}
		}

		#endregion
		#region public methods

		/// <summary>
		/// Gets a spawn position 
		/// In case this is not a reusable UnitSpawnPoint the function will make sure that the next time called on this spawn point it will return false;
		/// </summary>
		/// <returns></returns>
		public Vector3 GetSpawnPosition()
		{
			if (!IsSpawnAvailable)
			{
				Debug.LogError("Tried to get spawn position but unit spawn is no longer available", gameObject);
				return Vector3.zero;
			}

			// A one-shot spawn is marked unavailable before its position is computed. Every later
			// call takes the error path and returns Vector3.zero.
			if (!_isResusable)
			{
				IsSpawnAvailable = false;
			}

			return InternalGetSpawnPoint();
		}

		/// <summary>
		/// Asserts the spawn point to be removed even in cases where his type is resuable
		/// </summary>
		public void ForceDestroy()
		{
			// Only this component is destroyed. OnDestroy still unregisters it from the manager,
			// whatever the reusable flag says.
			Destroy(this);
		}

		#endregion
		#region abstract methods

		/// <summary>
		/// Sets up the BaseUnitSpawn for operation
		/// </summary>
		protected abstract void Setup();

		// ReSharper disable once MemberCanBePrivate.Global
		protected abstract Vector3 InternalGetSpawnPoint();

		#endregion
	}
}
