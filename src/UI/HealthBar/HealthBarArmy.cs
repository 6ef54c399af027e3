namespace UI.HealthBar
{
	using System.Collections.Generic;
	using Types;
	using Units;
	using UnityEngine;

	/// <summary>
	/// This represents a unity UI health bar to listen on a damageable
	/// </summary>
	public class HealthBarArmy : AnimatedHealthBar
	{
		private Dictionary<UnitHealthStateType, Color> _healthStateToHealthBarColorDictionary;

		/// <summary>
		/// Called when a unit changes state
		/// </summary>
		/// <param name="unitHealthStateData">The unit health state data</param>
		private void OnUnitHealthStateChanged(UnitHealthStateData unitHealthStateData)
		{
			// The dictionary is built in SetupColors. A state change before that call, or for a
			// state missing from the dictionary, throws.
			SetColor(_healthStateToHealthBarColorDictionary[unitHealthStateData.UnitHealthStateType]);
		}

		/// <summary>
		/// Clears event listeners
		/// </summary>
		protected override void ClearEventListenersFromCurrentTarget()
		{
			base.ClearEventListenersFromCurrentTarget();

			// Called before Target is replaced, so the old unit's state listener is removed here.
			if (Target == null || Target.BaseUnit == null || 
				Target.BaseUnit.UnitHealthStateManager == null)
			{
				return;
			}

			Target.BaseUnit.UnitHealthStateManager.UnitHealthStateChanged -= OnUnitHealthStateChanged;
		}

		/// <summary>
		/// Subscribes to target event listeners
		/// </summary>
		/// <param name="destroyOnDeath">Whether or not to destroy health bar on target's death</param>
		protected override void SubscribeToTargetEvents(bool destroyOnDeath)
		{
			base.SubscribeToTargetEvents(destroyOnDeath);

			// Damageables without a unit health state manager get no state-based coloring.
			var hasUnitHealthStateManager = Target != null && Target.BaseUnit != null && Target.BaseUnit.UnitHealthStateManager != null;

			if (!hasUnitHealthStateManager)
			{
				return;
			}

			Target.BaseUnit.UnitHealthStateManager.UnitHealthStateChanged += OnUnitHealthStateChanged;
		}

		/// <summary>
		/// Sets health state changed to color dictionary
		/// </summary>
		/// <param name="lightColor">Bar color if life above 50%</param>
		/// <param name="darkColor">Color if life is below 50%</param>
		/// <param name="criticalHealthColor">The critical health fraction color (nullable)</param>
		public override void SetupColors(Color lightColor, Color darkColor, Color? criticalHealthColor = null)
		{
			// Without a fill image the dictionary is never built.
			if (FillBarImage == null)
			{
				return;
			}

			// Critical falls back to darkColor when no critical color is given. Injured and
			// Healthy share lightColor.
			_healthStateToHealthBarColorDictionary = new Dictionary<UnitHealthStateType, Color>
			{
				{ UnitHealthStateType.Critical, !criticalHealthColor.HasValue ? darkColor : criticalHealthColor.Value },
				{ UnitHealthStateType.Injured, lightColor },
				{ UnitHealthStateType.Healthy, lightColor },
			};

			// Starts at the light color until the first state change.
			SetColor(lightColor);
		}

		/// <summary>
		/// Sets the color of the health bar
		/// </summary>
		/// <param name="color">The color to set</param>
		protected override void SetColor(Color color)
		{
			FillBarImage.color = color;
		}

		/// <summary>
		/// Sets the visibility of the container
		/// </summary>
		/// <param name="show">If true shows the container, otherwise hides the container gameobject</param>
		public override void SetVisibility(bool show)
		{
			if (Container == null)
			{
				return;
			}

			Container.SetActive(show && ShouldShowHealthBar);
		}
	}
}
