/*
 * Keeps control of Unity's global time scale behind a lock flag, and can tween the scale to a
 * target and later back to the value it had before. The static constructor starts unlocked and
 * subscribes to scene changes and client disconnects. Either event locks the manager and forces
 * the scale to 1. While locked, SetTimeScale does nothing, and that includes the per-frame setter
 * used by tweens. Callers must call SetCanManipulateTimeScale(true) to unlock it again.
 */
using System.Collections;
using Assets.Scripts.Utils;
using static Assets.Scripts.Utils.TweenEases;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Managers
{
	public static class TimeScaleManager
	{
		public const float DEFAULT_TIME_SCALE = 1.0f;

		private static bool _canManipulateTimeScale;
		private static float? _previousTimeScale;

		static TimeScaleManager()
		{
			_canManipulateTimeScale = true;
			SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
			WelrenexNetworkManager.ClientDisconnectedFromServer += OnClientDisconnectedFromServer;
		}

		private static void OnClientDisconnectedFromServer()
		{
			SetCanManipulateTimeScale(false, true);
		}

		private static void SceneManagerOnActiveSceneChanged(Scene arg0, Scene scene)
		{
			SetCanManipulateTimeScale(false, true);
		}

		/// <summary>
		/// Only touches Time.timeScale when forceDefaultTimeScale is true, so passing false just
		/// changes the lock.
		/// </summary>
		public static void SetCanManipulateTimeScale(bool canManipulate, bool forceDefaultTimeScale = false)
		{
			_canManipulateTimeScale = canManipulate;

			if (!forceDefaultTimeScale)
			{
				return;
			}

			Time.timeScale = DEFAULT_TIME_SCALE;
		}

		public static void SetTimeScale(float timeScale)
		{
			if (!_canManipulateTimeScale)
			{
				return;
			}

			Time.timeScale = timeScale;
		}

		/// <summary>
		/// Does nothing unless a SetTimeScaleTween call stored a previous value. For example, at
		/// scale 1, SetTimeScaleTween(0.5f, 0.2f) stores 1; this then tweens from the current 0.2
		/// back to 1 and clears the stored value.
		/// </summary>
		public static IEnumerator ResetTimeScaleTween(float duration)
		{
			if (_previousTimeScale == null)
			{
				yield break;
			}

			float targetTimeScale = _previousTimeScale.Value;

			yield return TweenTimeScale(duration, Time.timeScale, targetTimeScale);

			_previousTimeScale = null;
		}

		public static IEnumerator SetTimeScaleTween(float duration, float endTimeScale)
		{
			// Overwrites any stored value, so two tweens in a row without a reset keep only the
			// scale seen at the second call.
			_previousTimeScale = Time.timeScale;

			yield return TweenTimeScale(duration, Time.timeScale, endTimeScale);
		}

		public static IEnumerator SetTimeScaleTween(float duration, float startTimeScale, float endTimeScale)
		{
			_previousTimeScale = Time.timeScale;

			yield return TweenTimeScale(duration, startTimeScale, endTimeScale);
		}

		private static IEnumerator TweenTimeScale(float duration, float startTimeScale, float endTimeScale)
		{
			// Each tween step goes through SetTimeScale, so a tween that is still running stops
			// changing the scale once the manager is locked.
			yield return FastTween.Tween(startTimeScale, endTimeScale, duration, SetTimeScale, EaseType.easeInOutCubic, null, true);
		}
	}
}
