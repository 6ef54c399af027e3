namespace UI
{
	using Assets.Scripts.Utils;
	using UnityEngine;

	/// <summary>
	/// This represents the go indicator behaviour used on arrows and text for turning left/right
	/// </summary>
	public class GoIndicatorUI : MonoSingleton<GoIndicatorUI>
	{
		/// <summary>
		/// The type of move to go indicate
		/// </summary>
		public enum GoIndicatorAnimationType 
		{
			Left,
			Right
		}

		[SerializeField, Tooltip("The go indicator animator")]
		private Animator _goIndicatorAnimator;

		/// <summary>
		/// Initialises the go indicator UI
		/// </summary>
		protected override void InternalInit()
		{

		}

		/// <summary>
		/// Internally destroy this object
		/// </summary>
		protected override void InternalOnDestroy()
		{

		}

		/// <summary>
		/// Plays the go indicator animation
		/// </summary>
		/// <param name="goIndicatorAnimationType">Go indicator animation type</param>
		public void Play(AnimatorConsts.AnimatorParameterName goIndicatorAnimationType)
		{
			// The caller picks the animator trigger directly. Play has no left/right checks of its
			// own.
			_goIndicatorAnimator.TrySetTrigger(goIndicatorAnimationType);
		}

		/// <summary>
		/// Stops the go indicator animation
		/// </summary>
		public void Stop()
		{
			// Stopping is a separate trigger, so the animator must leave whichever indicator state
			// is playing when it fires.
			_goIndicatorAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.StopGoIndicators);
		}
	}
}
