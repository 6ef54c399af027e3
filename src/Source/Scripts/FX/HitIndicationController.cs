/*
 * Flashes a material property on a hit. The additive color is set, and then over
 * _indicationDuration the property follows _indicationCurve at elapsed time divided by duration.
 * Only one animation runs at a time, held in _animationCoroutine. PlayIndicationOnce runs a single
 * flash, and PlayIndicationLooped runs a fixed count or loops endlessly. Stop, or disabling the
 * object, clears the animation. A death reported to PlayIndicationOnce raises PredictedDeath even
 * while a flash is already running.
 */
using System;
using System.Collections;
using UnityEngine;
using Assets.Scripts.FX;

/// <summary>
///     Controls the tiny indicator that displays the player that he has hit an enemy building or unit.
/// </summary>
[RequireComponent(typeof(MaterialController))]
public class HitIndicationController : MonoBehaviour
{
    [Tooltip("The color of the indication (Additive)")] [SerializeField]
    private Color _indicationColor;

    [SerializeField] [Tooltip("The duration of the indication")]
    private float _indicationDuration;

    [Tooltip("The animation curve of the indication")] [SerializeField]
    private AnimationCurve _indicationCurve;

    [Tooltip("The material property to play the hit indication on")] [SerializeField]
    private MaterialProperty _hitMaterialProperty;

    public event Action PredictedDeath;
    public bool DidPredictDeath { get; private set; }

    private Color _originalTintColor;
    private MaterialController _materialController;
    /// <summary>
    /// Elapsed time shared by every flash; Stop, OnDisable and the end of each flash reset it to 0.
    /// </summary>
    private float _animationTime;
    private IEnumerator _animationCoroutine;

    private void Awake()
    {
        _materialController = GetComponent<MaterialController>();
    }

    private void OnDisable()
    {
        // Unity halts coroutines on disable, so clearing the handle lets the next play start.
        _animationTime = 0;
        _animationCoroutine = null;
    }

    #region Public Methods

    public void PlayIndicationOnce(float delay, bool didDie)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (didDie)
        {
            DidPredictDeath = true;
            // Raised before the busy check. DidPredictDeath is never cleared here once set.
            PredictedDeath.SafeInvoke(true);
        }

        if (_animationCoroutine != null)
        {
            return;
        }

        // The callback clears the handle when the flash ends, so the next hit can play.
        _animationCoroutine = HandleIndicationAnimation(delay, () => { _animationCoroutine = null; });

        StartCoroutine(_animationCoroutine);
    }

    /// <summary>
    ///     Plays the indication constantly
    /// </summary>
    public void PlayIndicationLooped(int iterations = 5, float delay = 0, bool endless = false)
    {
        // Returns when the object is inactive or any animation is already running.
        bool loopIsActive = gameObject.activeInHierarchy && _animationCoroutine == null;
        if (!loopIsActive)
        {
            return;
        }

        _animationCoroutine = !endless
            ? InternalPlayIndicationLooped(iterations, delay)
            : InternalPlayIndicationLoopEndlessly(delay);

        StartCoroutine(_animationCoroutine);
    }

    public void Stop()
    {
        _animationTime = 0;
        // Writes the curve's value at time 0 so the property returns to its start; the additive
        // color is left as set.
        UpdateAdditiveProperty();

        if (_animationCoroutine != null)
        {
            StopCoroutine(_animationCoroutine);
            _animationCoroutine = null;
        }
    }

    #endregion

    #region Internal Animation Methods

    private IEnumerator InternalPlayIndicationLoopEndlessly(float delay = 0f)
    {
        while (true)
        {
            // Yielding the nested enumerator runs one full flash, including its delay, before the
            // next one starts.
            yield return HandleIndicationAnimation(delay);
        }
    }

    /// <summary>
    ///     Plays the indication animation a given amount of times.
    /// </summary>
    private IEnumerator InternalPlayIndicationLooped(int iterations, float delay = 0f)
    {
        while (iterations > 0)
        {
            yield return HandleIndicationAnimation(delay);
            iterations--;
        }

        // Five iterations give five flashes. With zero or fewer, no flash plays and the handle
        // clears at once.
        _animationCoroutine = null;
    }

    private IEnumerator HandleIndicationAnimation(float delay, Action callback = null)
    {
        if (_materialController != null)
        {
            _materialController.SetAdditiveColor(_indicationColor);
        }
        else
        {
            yield break;
        }

        if (delay > 0)
        {
            // In looped play the delay comes before every flash, not only the first.
            yield return new WaitForSeconds(delay);
        }

        // A 0.2 s duration at 60 fps takes about 12 frames. The last sample can pass 1 slightly,
        // because time is added before it is evaluated.
        while (_animationTime < _indicationDuration)
        {
            _animationTime += Time.deltaTime;

            UpdateAdditiveProperty();

            yield return null;
        }

        _animationTime = 0;
        callback.SafeInvoke(true);
    }

    #endregion

    private void UpdateAdditiveProperty()
    {
        if (_materialController == null)
        {
            return;
        }

        _materialController.SetMaterialProperty(_hitMaterialProperty,
            _indicationCurve.Evaluate(_animationTime / _indicationDuration));
    }
}
