/*
 * Links this effect's transform to a networked unit's ray line. Setup disables the component and
 * starts a lookup for the object with the given network id, and the whole lookup is restarted each
 * time it reports nothing. When the object is found, its bezier controller is pointed at this
 * transform and its line is opened. On destruction the line is closed, or a still-pending lookup
 * is stopped.
 */
using Assets.Scripts.Abilities;
using UnityEngine;
using UnityEngine.Networking;

public class UnitConnectorEffect : MonoBehaviour
{
	private uint _targetNetId;

	private Coroutine _findLocalObjectCoroutine;
	private BezierController _rayBezierController;

	public void Setup(uint connectedUnitNetId)
	{
		enabled = false;

		_targetNetId = connectedUnitNetId;
		_findLocalObjectCoroutine = NetworkUtil.FindLocalClientObject(new NetworkInstanceId(connectedUnitNetId), FoundConnectedUnit, 3, 0.5f);
	}

	public uint TargetNetId { get { return _targetNetId; } }

	private void FoundConnectedUnit(GameObject foundGameObject)
	{
		// On fail retry
		if (foundGameObject == null)
		{
			Setup(_targetNetId);
		}
		else
		{
			IRayBezierController foundController = foundGameObject.GetComponentInChildren<IRayBezierController>();
			if (foundController != null)
			{
				_rayBezierController = foundController.RayBezierController;
			}

			if (_rayBezierController != null)
			{
				_rayBezierController.BezierTarget = transform;
				_rayBezierController.AnimateOpenCloseLine(true);
			}

			// Marks the lookup as finished, so OnDestroy has nothing to stop.
			_findLocalObjectCoroutine = null;
		}
	}

	private void OnDestroy()
	{
		if (_rayBezierController != null)
		{
			_rayBezierController.AnimateOpenCloseLine(false);
			_rayBezierController = null;
		}
		else if (_findLocalObjectCoroutine != null)
		{
			NetworkUtil.StopFindLocalClientObject(_findLocalObjectCoroutine);
			_findLocalObjectCoroutine = null;
		}
	}
}
