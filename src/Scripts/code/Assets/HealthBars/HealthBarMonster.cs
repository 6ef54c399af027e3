/*
 * Draws a monster's health as a row of phase bars, each slider covering an equal share of life,
 * plus an indication bar that shows recent player damage, lingers, then drains away. Health
 * changes from the target set the current fraction and phase and toggle phase images. A static
 * damage event accumulates indication for the matching monster and restarts a timeout. Update
 * smooths the sliders toward their targets each frame and, once the timeout passes, starts a flush
 * that animates the indication to zero in a coroutine. Phase changes also force a flush, and
 * _lastPhaseIndex only catches up to _currentPhaseIndex when a flush ends, so the indication stays
 * drawn on the phase where it started.
 */
using System.Collections;

using UI.HealthBar;

using UnityEngine;
using UnityEngine.UI;

using MideRel.Utils;

using Assets.Scripts.Player;

public class HealthBarMonster : BaseHealthBar {
    /// <summary>
    /// One slider per phase, lowest life first; UpdateBarValues loops over this array and uses the
    /// same index for the indication sliders, so that array, when not empty, must be at least as
    /// long.
    /// </summary>
    [SerializeField]
    [Header("UI Components")]
    [Tooltip("The slider component controlling the fill bar")]
    private Slider[] _healthBarFillSliders;

    [SerializeField]
    [Tooltip("The slider component controlling the indication bar")]
    private Slider[] _healthBarIndicationSliders;

    /// <summary>
    /// The number of images sets how many phases life is split into, e.g. 3 images give phases of
    /// one third each.
    /// </summary>
    [SerializeField]
    [Tooltip("The images used to display the current phase of the health bar")]
    private Image[] _phaseImages;

    [SerializeField]
    [Tooltip("The container used to show or hide the health bar")]
    private GameObject _container;

    private float _currentHealthFraction = 1.0f;
    /// <summary>
    /// Player damage accumulated since the last flush, as a fraction of StartingLife, clamped to
    /// 0..1.
    /// </summary>
    private float _currentHealthIndicationFraction = 0.0f;
    /// <summary>
    /// Animated indication value during a flush, read through DisplayedHealthIndicationFraction.
    /// </summary>
    private float _displayedHealthIndicationFraction = 0.0f;
    /// <summary>
    /// Indication value captured when a flush starts; the flush animation scales its curve input by
    /// it.
    /// </summary>
    private float _lastHealthIndicationFraction = 0.0f;

    private int _currentPhaseIndex = 2; // As we lerp on render, we need to trigger show health bar on very first update, there's -1 phase
    private int _lastPhaseIndex = 2; // 2 is the max phaseindex, under normal circumstances

    private bool _isFlushing = false;

    [SerializeField]
    [Range(0, 1)]
    [Space]
    [Header("Animation Variables")]
    [Tooltip("The duration (in seconds) it should take the health indication flushing animation to complete")]
    private float _healthIndicationFlushDuration = 0.2f;

    [SerializeField]
    [Range(0, 2)]
    [Tooltip("The duration to wait before flushing the indication, since last damage occured")]
    private float _healthIndicationFlushTimeout = 0.5f;

    [SerializeField]
    [Tooltip("The duration (in seconds) it should take the health indication flushing animation to complete")]
    private AnimationCurve _healthIndicationFlushCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    /// <summary>
    /// Used as a per-frame lerp factor, so the smoothing depends on frame rate: at 0.05 each frame
    /// closes 5% of the remaining gap.
    /// </summary>
    [SerializeField]
    [Range(0.001f, 1)]
    [Tooltip("How fast should the bar lerp to its target value")]
    private float _barLerpingSpeed = 0.05f;

    /// <summary>
    /// Time after which TryFlushHealthIndication flushes; float.MaxValue means no flush is pending.
    /// </summary>
    private float _lastDamageTimeout = float.MaxValue;

    public override GameObject Container {
        get {
            return _container;
        }
    }

    private float DisplayedHealthIndicationFraction {
        get {
            if (_isFlushing) {
                return _displayedHealthIndicationFraction;
            }

            return _currentHealthIndicationFraction;
        }
    }

    private void Update () {
        UpdateBarValues();
        TryFlushHealthIndication();
    }

    protected override void OnDestroy () {
        base.OnDestroy();
        ClearEventListenersFromCurrentTarget();
    }

    protected override void SubscribeToTargetEvents(bool destroyOnDeath) {
        base.SubscribeToTargetEvents(destroyOnDeath);

        if (Target == null) {
            return;
        }

        // The damage event is static and raised for every monster, so the handler filters by
        // Target; it must be removed in ClearEventListenersFromCurrentTarget or the static event
        // keeps this instance referenced.
        PlayerDamageAccumulator.DamageInflictedToMonsterClient += OnHealthIndicationFractionChanged;
    }

    public override void SetVisibility(bool show) {
        _container.SetActive(show);
    }

    public override void SetupColors(Color lightColor, Color darkColor, Color? criticalHealthColor = null) {}

    protected override void SetColor(Color color) {}

    protected override void ClearEventListenersFromCurrentTarget() {
        PlayerDamageAccumulator.DamageInflictedToMonsterClient -= OnHealthIndicationFractionChanged;

        base.ClearEventListenersFromCurrentTarget();
    }

    protected override void TargetOnHealthChanged(Damageable damageable, float deltaHealth) {
        _currentHealthFraction = damageable.LifeRatio;
        // Example with 3 phase images: a life ratio of 0.5 gives floor(1.5) = 1, and full life
        // gives 3, which is clamped to 2.
        _currentPhaseIndex = (int) Mathf.Clamp(Mathf.Floor(_currentHealthFraction * _phaseImages.Length), 0, _phaseImages.Length - 1);

        // Only the image at the boundary is toggled, so a jump across more than one phase leaves
        // the images in between as they were.
        if (_lastPhaseIndex != _currentPhaseIndex) {
            if (_lastPhaseIndex > _currentPhaseIndex) {
                _phaseImages[_lastPhaseIndex].enabled = false;
            }

            else {
                _phaseImages[_currentPhaseIndex].enabled = true;
            }

            // Early exit to avoid extra flushing. When switching phases healthIndicationFraction is always 0
            if (_isFlushing) {return;}
            FlushHealthIndicationFraction();
        }
    }

    private void UpdateBarValues () {
        // Position within the current phase: 0.5 life with 3 phases gives 1.5 % 1 = 0.5; an exact
        // boundary gives 0, which is shown as a full bar instead.
        float currentPhaseValue = _currentHealthFraction * _phaseImages.Length % 1;
        currentPhaseValue = Mathf.Approximately(currentPhaseValue, 0) ? 1 : currentPhaseValue;

        for (int i = 0; i < _healthBarFillSliders.Length; i++) {
            UpdateHealthBarValues(i, currentPhaseValue);
            UpdateIndicationBarValues(i, currentPhaseValue);
        }
    }

    private void UpdateHealthBarValues (int phaseIndex, float currentPhaseValue) {
        Slider slider = _healthBarFillSliders[phaseIndex];

        if (phaseIndex < _currentPhaseIndex) {
            slider.normalizedValue = 1;
        }

        else if (phaseIndex == _currentPhaseIndex) {
            slider.normalizedValue = Mathf.Lerp(
                slider.normalizedValue, 
                currentPhaseValue, 
                _barLerpingSpeed
            );

            if (_isFlushing) {
                // Indication is a fraction of total life, so multiplying by the slider count
                // converts it to one bar's scale: 0.1 of life over 3 bars is 0.3 of a bar.
                _healthBarIndicationSliders[phaseIndex].normalizedValue = Mathf.Lerp(
                    _healthBarIndicationSliders[phaseIndex].normalizedValue,
                    Mathf.Clamp01(slider.normalizedValue + _currentHealthIndicationFraction * _healthBarFillSliders.Length),
                    _barLerpingSpeed
                );
            }
        }

        else {
            slider.normalizedValue = 0;
        }

        if (_isFlushing) {
            slider.normalizedValue = Mathf.Lerp(
                slider.normalizedValue, 
                Mathf.Clamp01(slider.normalizedValue + _currentHealthIndicationFraction), 
                _barLerpingSpeed
            );
        }
    }

    private void UpdateIndicationBarValues (int phaseIndex, float currentPhaseValue) {
        if (_healthBarIndicationSliders.Length <= 0) {
            return;
        }

        Slider slider = _healthBarIndicationSliders[phaseIndex];

        // Indication sliders follow _lastPhaseIndex, the phase in effect when the pending damage
        // began; during a flush the current phase's slider is left to UpdateHealthBarValues.
        if (phaseIndex < _lastPhaseIndex) {
            if (!_isFlushing || phaseIndex != _currentPhaseIndex) {
                slider.normalizedValue = 0;
            }
        }

        else if (phaseIndex == _lastPhaseIndex) {
            // After a phase change the old phase's fill is empty, so only the indication remains
            // drawn on it.
            float indicationPhaseValue = _lastPhaseIndex != _currentPhaseIndex ? 0 : currentPhaseValue;

            slider.normalizedValue = Mathf.Lerp(
                slider.normalizedValue, 
                Mathf.Clamp01(indicationPhaseValue + DisplayedHealthIndicationFraction * _healthBarFillSliders.Length), 
                _barLerpingSpeed
            );
        }

        else {
            if (!_isFlushing || phaseIndex != _currentPhaseIndex) {
                slider.normalizedValue = 0;
            }
        }
        
    }

    private void FlushHealthIndicationFraction () {
        // Cleared even when already flushing, so TryFlushHealthIndication stops calling this every
        // frame.
        _lastDamageTimeout = float.MaxValue;

        if (_isFlushing) {return;}

        _lastHealthIndicationFraction = _currentHealthIndicationFraction;
        _isFlushing = true;
        _currentHealthIndicationFraction = 0;

        // An inactive hierarchy gets no animation: the flush completes at once and the phase
        // indices are synced.
        if (gameObject.activeInHierarchy) {
            JBMonoHelper.HelperGameObject.StartCoroutine(HandleHealthIndicationFlushAnimation());
        }

        else {
            _displayedHealthIndicationFraction = 0;
            _isFlushing = false;
            _lastPhaseIndex = _currentPhaseIndex;
        }
    }

    private IEnumerator HandleHealthIndicationFlushAnimation () {
        float healthIndicationFlushTimeout = Time.time + _healthIndicationFlushDuration;

        while(_isFlushing) {

            // The input falls from _lastHealthIndicationFraction to 0 over
            // _healthIndicationFlushDuration; e.g. with 0.2 captured, the curve is evaluated at
            // 0.1 halfway through.
            _displayedHealthIndicationFraction = _healthIndicationFlushCurve.Evaluate(
                Mathf.Clamp01((healthIndicationFlushTimeout - Time.time)/ _healthIndicationFlushDuration) 
                * _lastHealthIndicationFraction
            );

            // The loop ends only once the curve returns 0 or less, which the default EaseInOut(0,
            // 0, 1, 1) does at input 0.
            if (_displayedHealthIndicationFraction <= 0) {
                _isFlushing = false;
                _lastPhaseIndex = _currentPhaseIndex;
            }

            yield return new WaitForEndOfFrame();
        }
    }

    private void OnHealthIndicationFractionChanged (float deltaHealth, GameObject monsterGameObject) {
        if (monsterGameObject == null) {
            Debug.LogError("OnHealthIndicationFractionChanged was invoked for a null monster gameobject");
            return;
        }

        if (Target == null) {
            Debug.LogError("OnHealthIndicationFractionChanged was invoked but the target damageable of this healthbar is null");
            return;
        }

        if (Target.gameObject == null) {
            Debug.LogError("OnHealthIndicationFractionChanged was invoked but the target gameobject of this healthbar is null");
            return;
        }

        // Damage dealt to other monsters is ignored.
        if (monsterGameObject != Target.gameObject) {
            return;
        }

        // Example: 25 damage on 500 starting life adds 0.05, and each hit pushes the flush back by
        // _healthIndicationFlushTimeout.
        _currentHealthIndicationFraction = Mathf.Clamp01(_currentHealthIndicationFraction + deltaHealth / Target.StartingLife);
        _lastDamageTimeout = Time.time + _healthIndicationFlushTimeout;
    }

    private void TryFlushHealthIndication () {
        if (Time.time < _lastDamageTimeout) {
            return;
        }

        FlushHealthIndicationFraction();
    }

    protected override void TargetOnDied(Damageable damageable) {
        base.TargetOnDied(damageable);
        StartCoroutine(DestroyDelayed());
    }

    private IEnumerator DestroyDelayed() {
		// Waits long enough for a pending timeout and its flush animation to finish before the bar
		// is destroyed.
		yield return new WaitForSeconds(_healthIndicationFlushTimeout + _healthIndicationFlushDuration);
		Destroy(gameObject);
	}
}
