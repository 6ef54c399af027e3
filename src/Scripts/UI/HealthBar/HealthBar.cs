using UI.HealthBar;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This represents a health bar with bi colors
/// </summary>
public class HealthBar : BaseHealthBar 
{
	[SerializeField, Tooltip("The progress bar component of this health bar")]
	private ProgressBar _progressBar;

	[SerializeField]
	private GameObject _healthBarContainer;

	/// <summary>
	/// Return the level UI container gameobject
	/// </summary>
	public override GameObject Container { get { return _healthBarContainer; } }

	/// <summary>
	/// Caches data on awake
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		if (!_progressBar)
		{
			// Falls back to a ProgressBar on the container when none is assigned. The container
			// must then be set.
			_progressBar = _healthBarContainer.GetComponent<ProgressBar>();
		}
	}

	/// <summary>
	/// Clears on destroy
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		// base.OnDestroy only drops the on-screen listener, so target listeners are removed here.
		// Otherwise the damageable would keep calling a destroyed bar.
		ClearEventListenersFromCurrentTarget();
	}

	/// <summary>
	/// Sets the color of the progress bar
	/// </summary>
	/// <param name="color">The color to set</param>
	protected override void SetColor(Color color)
	{

	}

	/// <summary>
	/// Updates the health bar values
	/// </summary>
	/// <param name="damageable">The current damageable target</param>
	/// <param name="deltaHealth">What amount of health has changed (delta health)</param>
	protected override void TargetOnHealthChanged(Damageable damageable, float deltaHealth)
	{
		// Fraction of starting life, e.g. 30 of 120 gives 0.25.
		_progressBar.Value = damageable.CurrentLife / Target.StartingLife;
	}

	/// <summary>
	/// Called when the health bar target dies an should be removed and destroyed
	/// </summary>
	/// <param name="damageable">The damageable which changed</param>
	protected override void TargetOnDied(Damageable damageable)
	{
		// The base clears target listeners before the object is destroyed.
		base.TargetOnDied(damageable);
		Destroy(gameObject);
	}

	/// <summary>
	/// Sets ups the colors of this health bar
	/// </summary>
	/// <param name="lightColor">Bar color if life above 50%</param>
	/// <param name="darkColor">Color if life is below 50%</param>
	/// <param name="criticalHealthColor">The critical health fraction color</param>
	public override void SetupColors(Color lightColor, Color darkColor, Color? criticalHealthColor = default(Color?))
	{
		if (_progressBar == null)
		{
			return;
		}

		_progressBar.FillImage.color = lightColor;
		_progressBar.BackgroundImage.color = darkColor;
	}

	/// <summary>
	/// Sets the visibility of the container
	/// </summary>
	/// <param name="show">If true shows the container, otherwise hides the container gameobject</param>
	public override void SetVisibility(bool show)
	{
		if (_healthBarContainer == null)
		{
			return;
		}

		// Shows only when on screen and the flag allows it, so SetVisibility(true) cannot override
		// SetShouldShowHealthBar(false).
		_healthBarContainer.SetActive(show && ShouldShowHealthBar);
	}
}
