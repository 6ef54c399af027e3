/*
 * Moves a UI element in each LateUpdate to the screen-space projection of a target transform plus
 * an offset, and raises IsInScreen when its on-screen state flips. Setup is staged: Awake, on
 * clients only, waits for the local player controller before calling InitializeCanvas, which in
 * turn may wait for the camera. LateUpdate does nothing until Follow has set a target and a camera
 * is known. Subclasses extend the behaviour through the virtual InitializeCanvas,
 * GetFollowPosition, SetVisibility, ClearEventListeners and InternalOnDestroy hooks.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using UnityEngine;

/// <summary>
///   This component moves its canvas to whatever position the set target
///   has in the world space
/// </summary>
public class CanvasFollowWorldObject : MonoBehaviour
{
    #region Public properties
    protected CanvasGroup CanvasGroup { get; private set; }
    protected Transform TargetTransform { get; private set; }
    protected Vector3 ScreenBoundsOffset { get; private set; }
    protected BaseUnit BaseUnit { get; private set; }
    #endregion

    #region Public events
    public event Action<bool> IsInScreen;
    public event Action<CanvasFollowWorldObject> Destroyed;
    #endregion

    #region Public fields
    public bool LastOnScreenState => _lastOnScreenState;
    #endregion

    #region Private fields
    private bool _lastOnScreenState;
    private Transform _transform;
    private Camera _camera;
    #endregion

#region Unity event functions
    protected virtual void Awake()
    {
        // On non-clients nothing is bound, so InitializeCanvas never runs, _camera stays null and
        // LateUpdate always returns early.
        if (!WelrenexNetworkManager.IsClient)
        {
            return;
        }

        if (PlayerControllerClient.Me != null)
        {
            // Bypass the event if the local player is already assigned.
            OnLocalPlayerControllerAssigned();
        }
        else
        {
            PlayerControllerClient.LocalPlayerControllerAssigned += OnLocalPlayerControllerAssigned;
        }

        WelrenexNetworkManager.Instance.ServerStarted += OnServerStarted;
    }

    protected void OnDestroy()
    {
        // Listeners are removed first, then the subclass hook runs, then Destroyed is raised and
        // its invocation list cleared.
        ClearEventListeners();
        InternalOnDestroy();
        Destroyed.SafeInvoke(this, true);
        Destroyed = null;
    }

    protected void LateUpdate()
    {
        if (TargetTransform == null || _camera == null)
        {
            return;
        }

        // Follow comes before culling, so the on-screen test uses this frame's new position.
        FollowTarget();
        HandleUiCulling();
    }
#endregion

#region Protected functions
    protected virtual void InitializeCanvas()
    {
        CanvasGroup = GetComponent<CanvasGroup>();
        _transform = transform;
        if (CameraManager.instance == null)
        {
            CameraManager.CameraInitialized += OnCameraInitialized;
        }
        else
        {
            _camera = CameraManager.instance.GameCamera;
        }
        // The forced first call raises IsInScreen even when the result matches the default false,
        // using the element's position from before any following.
        HandleUiCulling(true);
    }

    protected virtual Vector3 GetFollowPosition()
    {
        Vector3 position = TargetTransform.position;
        // WorldToScreenPoint gives pixel x and y plus z as the depth from the camera in world
        // units; the offset is added in that space, so a target projecting to (400, 300) with
        // offset (0, 50, 0) places the element at (400, 350).
        Vector3 screenPosition = _camera.WorldToScreenPoint(position) + ScreenBoundsOffset;
        return screenPosition;
    }

    protected virtual void SetVisibility(bool isVisible)
    {
        // CanvasGroup is fetched in InitializeCanvas, so this does nothing before then or when the
        // object has no CanvasGroup; only alpha changes, not interactivity or raycast blocking.
        if (CanvasGroup == null)
        {
            return;
        }

        // Just calling the GameObject.SetActive will not realistically disable the UI
        // as its the Unity engine which has to recalculate the layouts of the UI which
        // actually triggers the overdraw in this specific case.
        // So we just simply set its alpha value to 0 or revert its status.
        CanvasGroup.alpha = isVisible ? 1 : 0;
    }

    protected virtual void ClearEventListeners()
    {
        CameraManager.CameraInitialized -= OnCameraInitialized;
        PlayerControllerClient.LocalPlayerControllerAssigned -= OnLocalPlayerControllerAssigned;
        if (WelrenexNetworkManager.Instance != null)
        {
            WelrenexNetworkManager.Instance.ServerStarted -= OnServerStarted;
        }
    }

    protected virtual void InternalOnDestroy()
    {
        // nothing by default.
    }
#endregion

#region Public functions
    /// <summary>
    /// This overload leaves BaseUnit as set by any earlier call.
    /// </summary>
    public void Follow(Transform transform, Vector3 screenBoundsOffset = default)
    {
        TargetTransform = transform;
        ScreenBoundsOffset = screenBoundsOffset;
    }

    public void Follow(Transform transform, BaseUnit baseUnit, Vector3 screenBoundsOffset = default)
    {
        BaseUnit = baseUnit;
        TargetTransform = transform;
        ScreenBoundsOffset = screenBoundsOffset;
    }
#endregion

#region Event handlers
    private void OnLocalPlayerControllerAssigned()
    {
        PlayerControllerClient.LocalPlayerControllerAssigned -= OnLocalPlayerControllerAssigned;
        InitializeCanvas();
    }

    private void OnServerStarted()
    {
        WelrenexNetworkManager.Instance.ServerStarted -= OnServerStarted;
        // Runs at most once per component; when this instance is not a client at server start, it
        // removes this component, not its GameObject.
        if (WelrenexNetworkManager.IsClient)
        {
            return;
        }
        Destroy(this);
    }

    private void OnCameraInitialized()
    {
        CameraManager.CameraInitialized -= OnCameraInitialized;
        _camera = CameraManager.instance.GameCamera;
    }
#endregion

#region Private methods
    private void FollowTarget()
    {
        _transform.position = GetFollowPosition();
    }

    private void HandleUiCulling(bool isFirstTime = false)
    {
        bool isOnScreen = UiUtil.IsScreenPointOnScreen(_transform.position);
        if (isOnScreen == _lastOnScreenState && !isFirstTime)
        {
            return;
        }

        IsInScreen.SafeInvoke(isOnScreen, true);
        _lastOnScreenState = isOnScreen;
    }
#endregion
}
