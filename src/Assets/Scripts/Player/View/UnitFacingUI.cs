/*
 * Each frame, after Update, places a screen-space indicator above the local player's living unit
 * and turns it to match the unit's heading; with no live local unit it hides the indicator.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class UnitFacingUI : MonoBehaviour {

	[SerializeField] private RectTransform _facingUiTransform;

	private void LateUpdate ()
	{
	    if (!WelrenexNetworkManager.IsClient || PlayerControllerClient.Me == null
	        || PlayerControllerClient.Me.Unit == null
	        || !PlayerControllerClient.Me.Unit.Damageable.IsAlive)
	    {
	        // The activeSelf check skips redundant SetActive calls every frame.
	        if (_facingUiTransform.gameObject.activeSelf)
	        {
	            _facingUiTransform.gameObject.SetActive(false);
	        }
	        return;
	    }

	    var unit = PlayerControllerClient.Me.Unit;
	    if (!_facingUiTransform.gameObject.activeSelf)
	    {
	        _facingUiTransform.gameObject.SetActive(true);
	    }
            
	    // Screen Z rotation is the negated world yaw, so a unit facing 90 degrees gives -90, a
	    // clockwise turn on screen.
	    _facingUiTransform.rotation = Quaternion.Euler(new Vector3(0, 0, -unit.transform.rotation.eulerAngles.y));
	    _facingUiTransform.position = CameraManager.instance.GameCamera.WorldToScreenPoint(unit.transform.position + 
	                                                                                       (unit.VisualController.WorldUiController.Height* Vector3.up));
	}
}
