namespace UI.HealthBar
{
	using System.Collections;
	using MideRel.Utils;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// This represents animated health bar for healths
	/// </summary>
	public abstract class AnimatedHealthBar : BaseHealthBar
	{
		[SerializeField, Tooltip("The slider component controlling the fill bar"), Header("UI Components")]
		private Slider _healthBarFillSlider;

		[SerializeField, Tooltip("The slider component controlling the indication bar")]
		private Slider _healthBarIndicationSlider;

		[SerializeField, Tooltip("The fill bar image component")]
		private Image _fillBarImage;

		[SerializeField, Tooltip("The container used to show or hide the health bar")]
		private GameObject _container;

		[SerializeField, Header("Animation Variables"), Space, Tooltip("The duration (in seconds) it should take the health indication flushing animation to complete")]
		[Range(0f, 1f)]
		private float _healthIndicationFlushDuration = 0.2f;

		[SerializeField, Tooltip("The duration to wait before flushing the indication, since last damage occured"), Range(0f, 2f)]
		private float _healthIndicationFlushTimeout = 0.5f;

		[SerializeField, Tooltip("The duration (in seconds) it should take the health indication flushing animation to complete")]
		private AnimationCurve _healthIndicationFlushCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

		[SerializeField, Range(0.001f, 1f)]
		[Tooltip("How fast should the bar lerp to its target value")]
		private float _barLerpingSpeed = 0.05f;

		private float _currentHealthFraction = 1f;

		private float _currentHealthIndicationFraction;
		private float _displayedHealthIndicationFraction;
		private float _lastHealthIndicationFraction;

		private float _lastDamageTimeout = float.MaxValue;

		private bool _isFlushing;

		/// <summary>
		/// The image component used for setting the fill
		/// </summary>
		protected Image FillBarImage { get { return _fillBarImage; } }

		/// <summary>
		/// The container gameobject to hide/show
		/// </summary>
		public override GameObject Container { get { return _container; } }

		/// <summary>
		/// The indication bar fraction to display on the UI
		/// </summary>
		private float DisplayedHealthIndicationFraction
		{
			get
			{
				if (_isFlushing)
				{
					return _displayedHealthIndicationFraction;
				}

				return _currentHealthIndicationFraction;
			}
		}

		/// <summary>
		/// Called every frame
		/// </summary>
		private void Update()
		{
			UpdateBarValues();
			TryFlushHealthIndication();
		}

		/// <summary>
		/// Clears the on destroy
		/// </summary> 
		protected override void OnDestroy()
		{
			base.OnDestroy();
			ClearEventListenersFromCurrentTarget();
		}

		/// <summary>
		/// Updates the UI values using current state data
		/// </summary>
		/// <param name="damageable">The damageable</param>
		/// <param name="deltaHealth">Delta health</param>
		protected override void TargetOnHealthChanged(Damageable damageable, float deltaHealth)
		{
			_currentHealthFraction = damageable.LifeRatio;

			if (_isFlushing)
			{
				return;
			}

			FlushHealthIndicationFraction();
		}

		/// <summary>
		/// Updates bars
		/// </summary>
		private void UpdateBarValues()
		{
			UpdateHealthBarValues(_currentHealthFraction);
			UpdateIndicationBarValues(_currentHealthFraction);
		}

		/// <summary>
		/// Updates the health bar values
		/// </summary>
		/// <param name="currentPhaseValue">The health bar currently pushed value</param>
		private void UpdateHealthBarValues(float currentPhaseValue)
		{
			_healthBarFillSlider.normalizedValue = currentPhaseValue;
		}

		/// <summary>
		/// Updates the indication bar values
		/// </summary>
		/// <param name="currentPhaseValue">The indication bar currently pushed value</param>
		private void UpdateIndicationBarValues(float currentPhaseValue)
		{
			_healthBarIndicationSlider.normalizedValue = Mathf.Lerp(_healthBarIndicationSlider.normalizedValue, 
																	Mathf.Clamp01(currentPhaseValue + DisplayedHealthIndicationFraction), 
																	_barLerpingSpeed);
		}

		/// <summary>
		/// Flushes the indication fraction after a defined timeout relative to the last damage received
		/// </summary>
		private void FlushHealthIndicationFraction()
		{
			_lastDamageTimeout = float.MaxValue;

			if (_isFlushing)
			{
				return;
			}

			_lastHealthIndicationFraction = _currentHealthIndicationFraction;
			_isFlushing = true;
			_currentHealthIndicationFraction = 0f;

			if (gameObject.activeInHierarchy)
			{
				JBMonoHelper.HelperGameObject.StartCoroutine(HandleHealthIndicationFlushAnimation());
			}
			else
			{
				_displayedHealthIndicationFraction = 0f;
				_isFlushing = false;
			}
		}

		/// <summary>
		/// Handles the health indication last value flushing
		/// </summary>
		private IEnumerator HandleHealthIndicationFlushAnimation()
		{
			var healthIndicationFlushTimeout = Time.time + _healthIndicationFlushDuration;

			while (_isFlushing)
			{
				_displayedHealthIndicationFraction = _healthIndicationFlushCurve.Evaluate(Mathf.Clamp01(((healthIndicationFlushTimeout - Time.time) / _healthIndicationFlushDuration)) * _lastHealthIndicationFraction);

				if (_displayedHealthIndicationFraction <= 0f)
				{
					_isFlushing = false;
				}

				yield return new WaitForEndOfFrame();
			}
		}

		/// <summary>
		/// Attempts to flush the health indication
		/// </summary>
		private void TryFlushHealthIndication()
		{
			if (Time.time < _lastDamageTimeout)
			{
				return;
			}

			FlushHealthIndicationFraction();
		}

		/// <summary>
		/// Called when the damageable dies
		/// </summary>
		/// <param name="damageable">The dying damageable</param>
		protected override void TargetOnDied(Damageable damageable)
		{
			base.TargetOnDied(damageable);
			//destroy this bar
			Destroy(gameObject);
		}
	}
}
