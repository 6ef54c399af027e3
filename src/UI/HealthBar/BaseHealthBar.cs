namespace UI.HealthBar
{
	using UnityEngine;

	/// <summary>
	/// This represents base health bar
	/// </summary>
	public abstract class BaseHealthBar : MonoBehaviour
	{
		/// <summary>
		/// Returns the target this health bar is following
		/// </summary>
		protected Damageable Target { get; private set; }

		/// <summary>
		/// This represents the canvas follow world object script for selecting target
		/// </summary>
		protected CanvasFollowWorldObject CanvasFollowWorldObject { get; private set; }

		/// <summary>
		/// Whether or not this should start as on screen. defaulted to true
		/// </summary>
		protected bool ShouldShowHealthBar = true;

		/// <summary>
		/// Returns the container gameobject to hide/show
		/// </summary>
		public abstract GameObject Container { get; }

		/// <summary>
		/// Caches data on awake
		/// </summary>
		protected virtual void Awake()
		{
			// Searches this object and its children. When none is found, on-screen callbacks never
			// arrive and visibility changes only through explicit calls.
			CanvasFollowWorldObject = GetComponentInChildren<CanvasFollowWorldObject>();

			if (CanvasFollowWorldObject != null)
			{
				// Removing before adding prevents a double subscription.
				CanvasFollowWorldObject.IsInScreen -= OnIsInScreen;
				CanvasFollowWorldObject.IsInScreen += OnIsInScreen;
			}
		}

		/// <summary>
		/// Clears on destroy
		/// </summary>
		protected virtual void OnDestroy()
		{
			if (CanvasFollowWorldObject != null)
			{
				CanvasFollowWorldObject.IsInScreen -= OnIsInScreen;
			}
		}

		/// <summary>
		/// Sets the target of this health bar
		/// </summary>
		/// <param name="healthBarData">The health bar data to use to determine the target</param>
		public virtual void SetTarget(HealthBarData healthBarData)
		{
			// Null data, or the same target again, changes nothing, so repeated calls never
			// subscribe twice.
			var isTargetChanged = healthBarData != null && healthBarData.Target != Target;

			if (!isTargetChanged)
			{
				return;
			}

			// Unhook from the old target first so its events stop updating this bar.
			ClearEventListenersFromCurrentTarget();

			if (healthBarData.Target == null)
			{
				// A null target hides the bar, and its listeners were already removed.
				gameObject.SetActive(false);
				return;
			}

			Target = healthBarData.Target;

			// Must follow the assignment because subscribing reads Target.
			SubscribeToTargetEvents(healthBarData.DestroyOnDeath);

			SetupFollowTargetLogic(healthBarData);

			// Draws the starting value right away. CurrentLife is passed in the delta slot, and
			// implementations read the damageable itself.
			TargetOnHealthChanged(healthBarData.Target, healthBarData.Target.CurrentLife);

			// Activated last, so the bar appears already showing the new target's value.
			gameObject.SetActive(true);
		}

		/// <summary>
		/// Sets the show health flag and shows the health bar if it is currently on screen
		/// </summary>
		/// <param name="shouldShow">Whether or not the health bar should initially show</param>
		public void SetShouldShowHealthBar(bool shouldShow)
		{
			ShouldShowHealthBar = shouldShow;

			// Only showing happens here. A false value is stored but hides nothing until the next
			// SetVisibility call.
			if (CanvasFollowWorldObject == null || !CanvasFollowWorldObject.LastOnScreenState || !shouldShow)
			{
				return;
			}

			SetVisibility(true);
		}

		/// <summary>
		/// Sets the visibility of the container
		/// </summary>
		/// <param name="show">If true shows the container, otherwise hides the container gameobject</param>
		public abstract void SetVisibility(bool show);

		/// <summary>
		/// Sets ups the colors of this health bar
		/// </summary>
		/// <param name="lightColor">Bar color if life above 50%</param>
		/// <param name="darkColor">Color if life is below 50%</param>
		/// <param name="criticalHealthColor">The critical health fraction color</param>
		public abstract void SetupColors(Color lightColor, Color darkColor, Color? criticalHealthColor = default(Color?));

		/// <summary>
		/// Sets the health bar color
		/// </summary>
		/// <param name="color">The color to set the health bar</param>
		protected abstract void SetColor(Color color);

		/// <summary>
		/// Updates the health bar values
		/// </summary>
		/// <param name="damageable">The current damageable target</param>
		/// <param name="healthChangedAmount">What amount of health has changed (delta health)</param>
		protected abstract void TargetOnHealthChanged(Damageable damageable, float healthChangedAmount);

		/// <summary>
		/// Called when the health bar target dies an should be removed and destroyed
		/// </summary>
		/// <param name="damageable">The damageable which changed</param>
		protected virtual void TargetOnDied(Damageable damageable)
		{
			ClearEventListenersFromCurrentTarget();
		}

		/// <summary>
		/// Clears the event listeners from the current target
		/// </summary>
		protected virtual void ClearEventListenersFromCurrentTarget()
		{
			if (Target != null)
			{
				Target.Died -= TargetOnDied;
				Target.HealthChanged -= TargetOnHealthChanged;
			}
		}

		/// <summary>
		/// Subscribes to the target events
		/// </summary>
		/// <param name="destroyOnDeath">Whether or not the target should be destroyed on died</param>
		protected virtual void SubscribeToTargetEvents(bool destroyOnDeath)
		{
			// HealthChanged is always subscribed. Died is subscribed only when destroyOnDeath is
			// set, so otherwise the bar outlives its target.
			Target.HealthChanged += TargetOnHealthChanged;

			if (destroyOnDeath)
			{
				Target.Died += TargetOnDied;
			}
		}

		/// <summary>
		/// Called when world object is in screen
		/// </summary>
		/// <param name="isOnScreen">The state of the visibility</param>
		private void OnIsInScreen(bool isOnScreen)
		{
			SetVisibility(isOnScreen);
		}

		/// <summary>
		/// Sets up the follow target logic for the canvas follow world object
		/// </summary>
		/// <param name="healthBarData">The health bar data holding the follow settings</param>
		private void SetupFollowTargetLogic(HealthBarData healthBarData)
		{
			// Unity's bool check also treats a destroyed component as missing.
			if (!healthBarData.Follow || !CanvasFollowWorldObject)
			{
				return;
			}

			// Unit targets also pass their BaseUnit to the follow logic.
			if (healthBarData.Target.BaseUnit)
			{
				CanvasFollowWorldObject.Follow(healthBarData.FollowTarget, healthBarData.Target.BaseUnit, healthBarData.UiOffset);
			}
			else
			{
				CanvasFollowWorldObject.Follow(healthBarData.FollowTarget, healthBarData.UiOffset);
			}
		}
	}
}
