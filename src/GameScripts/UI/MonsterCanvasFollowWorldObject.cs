/*
 * Places a canvas at a monster's screen position. In Offscreen mode the position is clamped inside
 * margins at the screen edges, and the canvas is shown only while CameraManager reports the
 * monster in range. Starting to spectate turns clamping off, and stopping turns it back on. In
 * Normal mode, or while the local player controls a monster unit, the position is not clamped and
 * the canvas stays visible. The spectating subscriptions made in InitializeCanvas are removed in
 * InternalOnDestroy.
 */
using UnityEngine;
using Assets.Scripts.UI;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using Assets.Scripts.Managers;
using Assets.Scripts.Spectating;

// A script used for making UI elements follow a monster, optionally clamped to the screen when it is offscreen
public class MonsterCanvasFollowWorldObject : CanvasFollowWorldObject
{
	private enum CanvasFollowMode
	{
		Normal,
		Offscreen
	}

	[Tooltip("Canvas Follow Mode - determines whether we should follow the target transform when it's not in screen space")]
	[SerializeField]
	private CanvasFollowMode _canvasFollowMode;

	[Range(0, 150)] [SerializeField]
	private float _yOffset = 60;

	[Range(0, 300)] [SerializeField]
	private float _xOffset = 210;

	private bool _shouldFollowTargetWhenOffScreen;

	protected override void InitializeCanvas()
	{
		base.InitializeCanvas();
		// Only Offscreen mode starts with clamping enabled, and the spectating handlers change
		// this flag only in that mode.
		_shouldFollowTargetWhenOffScreen = _canvasFollowMode == CanvasFollowMode.Offscreen;
		SetVisibility(true);
		SpectatingManager.StartSpectating += OnStartSpectating;
		SpectatingManager.StopSpectating += OnStopSpectating;
	}

	protected override void InternalOnDestroy()
	{
		SpectatingManager.StartSpectating -= OnStartSpectating;
		SpectatingManager.StopSpectating -= OnStopSpectating;
	}

	private void OnStartSpectating(GameObject spectatedGameObject)
	{
		if (_canvasFollowMode == CanvasFollowMode.Normal)
		{
			return;
		}

		SetVisibility(true);
		_shouldFollowTargetWhenOffScreen = false;
	}

	private void OnStopSpectating()
	{
		if (_canvasFollowMode == CanvasFollowMode.Normal)
		{
			return;
		}

		SetVisibility(true);
		_shouldFollowTargetWhenOffScreen = true;
	}

	protected override Vector3 GetFollowPosition()
	{
		Vector3 targetWorldPosition = TargetTransform.position;
		// ScreenBoundsOffset is added before any clamping, so the clamp limits apply to the
		// shifted point.
		Vector3 screenPosition = CameraManager.instance.GameCamera.WorldToScreenPoint(targetWorldPosition) + ScreenBoundsOffset;

		// A local monster player always sees the unclamped, visible canvas, even in Offscreen
		// mode.
		if (!_shouldFollowTargetWhenOffScreen || (PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null && PlayerControllerClient.Me.Unit.Type.IsMonsterUnitType()))
		{
			SetVisibility(true);
			return screenPosition;
		}

		// With a screen width of 1920 and _xOffset at 210, x is held to the range 210 to 1710, so
		// a target at x = -50 is drawn at 210.
		screenPosition.x = Mathf.Clamp(screenPosition.x, _xOffset, Screen.width - _xOffset);
		screenPosition.y = Mathf.Clamp(screenPosition.y, _yOffset, Screen.height - _yOffset);
		bool isMonsterInRange = CameraManager.instance.IsMonsterInRange(BaseUnit as BaseMonster);
		SetVisibility(isMonsterInRange);
		return screenPosition;
	}
}
