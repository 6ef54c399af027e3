/*
 * Shows a unit's health bar and name canvas only while the caller wants them shown and the follow
 * component reports the unit as on screen. SetVisibility stores the wish, OnIsInScreen stores the
 * on-screen state, and each re-applies the combined result, so the two can arrive in any order.
 */
using UI.HealthBar;
using UnityEngine;

[Beebyte.Obfuscator.NoNeedToSkip]
public class UnitCanvas : MonoBehaviour
{ 
    #region Inspector Fields

    [SerializeField]
	private BaseHealthBar _basehealthBar;

    [SerializeField]
	private NameCanvas _nameCanvas;

	[SerializeField]
	private CanvasFollowWorldObject _canvasFollowWorldObject;

	#endregion

	#region Public Properties

	public BaseHealthBar HealthBar { get { return _basehealthBar; } }
	public NameCanvas NameCanvas { get { return _nameCanvas; } }
	public CanvasFollowWorldObject CanvasFollowWorldObject { get { return _canvasFollowWorldObject; } }

	#endregion

	private bool _isInScreen;
	private bool _shouldShow = true;

	#region Public Functions

	public void SetFollowTarget(Transform target, BaseUnit baseUnit, Vector3 offset)
	{
		_canvasFollowWorldObject.Follow(target, baseUnit,offset);
	}

	public void SetVisibility(bool show)
	{
		_shouldShow = show;
		OnIsInScreen(_isInScreen);
	}

    #endregion

    #region Unity Events

    public void Awake()
	{
		// Starts hidden; the bars stay hidden until SetVisibility(true) is called, even while the
		// unit is on screen.
		SetVisibility(false);

		if (_canvasFollowWorldObject == null)
		{
			return;
		}

	    // Removing the handler before adding it ensures it is never attached twice.
	    _canvasFollowWorldObject.IsInScreen -= OnIsInScreen;
        _canvasFollowWorldObject.IsInScreen += OnIsInScreen;
	}

	#endregion

	#region Utility
	

	private void OnIsInScreen(bool isOnScreen)
	{
		_isInScreen = isOnScreen;
		// For example, on screen with _shouldShow false hides both parts, and so does off screen
		// with _shouldShow true.
		_basehealthBar.SetVisibility(isOnScreen && _shouldShow);
		_nameCanvas.SetVisibility(isOnScreen && _shouldShow);
	}

    private void OnDestroy()
    {
        if (_canvasFollowWorldObject != null)
        {
            _canvasFollowWorldObject.IsInScreen -= OnIsInScreen;
        }
    }

    #endregion
}
