/*
 * Carries the settings BaseHealthBar.SetTarget reads: which damageable to track, what transform
 * and offset to follow, and whether the bar is removed when the target dies.
 */
using UnityEngine;

namespace UI.HealthBar
{
	/// <summary>
	/// Wrapper class for sending parameters to a health bar 
	/// </summary>
	public class HealthBarData
	{
		/// <summary>
		/// Follow defaults to false, so followTarget and uiOffset go unused unless it is set to
		/// true.
		/// </summary>
		public HealthBarData(Damageable target, 
							 Transform followTarget, 
							 Vector3 uiOffset, 
							 bool destroyOnDeath = true, 
							 bool follow = false)
		{
			Target = target;
			FollowTarget = followTarget;
			UiOffset = uiOffset;
			DestroyOnDeath = destroyOnDeath;
			Follow = follow;
		}

		public Damageable Target { get; private set; }
		public Transform FollowTarget { get; private set; }
		public Vector3 UiOffset { get; private set; }
		public bool DestroyOnDeath { get; private set; }
		public bool Follow { get; private set; }
	}
}
