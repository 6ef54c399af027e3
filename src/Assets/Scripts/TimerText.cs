/*
 * Drives a whole-second countdown on a text element. StartCountdown sets the state and enables the
 * component, and Update shows the rounded-up remaining seconds. Update plays a tick and an
 * optional scale pulse each time that number changes, then invokes the callback and disables
 * itself at zero. StopCountdown ends the countdown early and also invokes the callback.
 */
using System;
using Assets.Scripts.Utils;
using TMPro;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class TimerText : MonoBehaviour
{
    [SerializeField] 
    private AudioClip _tickAudioClip;

    private bool _pulsate;
    private float _pulsateAmount;
    private float _pulsateTime;

    private float _time;
    private Assets.Scripts.UI.TextAdapter _text;
    private Action _callback;
    private int _previousTime;

    private Vector3 _originalScale;

    [SerializeField] 
    [Range(0f, 1f)] 
    private float _tickVolume = 0.15f;

    public void StartCountdown(float time, 
        Action callback = null, 
        bool pulsate = true, 
        float pulsateAmount = 0.2f, 
        float pulsateTime = 0.8f)
    {
        if (_text == null)
        {
            _text = GetComponent<Assets.Scripts.UI.TextAdapter>();
            _originalScale = _text.rectTransform.localScale;
        }

        // -1 never equals a displayed value, so the first Update always ticks.
        _previousTime = -1;

        _pulsate = pulsate;
        _time = time;
        _callback = callback;
        
        // Stored as a scale factor, so 0.2 becomes 1.2.
        _pulsateAmount = 1f + pulsateAmount;
        _pulsateTime = pulsateTime;

        _text.rectTransform.localScale = _originalScale;
        // Update runs only while the component is enabled, so a zero or negative time leaves the
        // countdown stopped without calling the callback.
        enabled = _time > 0f;
    }

    public void StopCountdown()
    {
        _time = 0f;
        enabled = false;
        _callback.SafeInvoke();
    }

    private void Update()
    {
        // Returns when the component is enabled before StartCountdown has fetched the text
        // adapter.
        if (_text == null)
        {
            return;
        }

        // The ceiling keeps 2.3 seconds left showing 3 until the value drops to 2.
        var time = Mathf.CeilToInt(_time);
        _text.text = time.ToString("N0");

        if (_previousTime != time)
        {
            MonoSingleton<SoundManager>.instance.Play2DClip(_tickAudioClip, _tickVolume);
            if (_pulsate && _previousTime != time)
            {
                Pulsate();
            }
        }

        _previousTime = time;

        _time -= Time.deltaTime;

        if (_time <= 0f)
        {
           _callback.SafeInvoke();
           enabled = false;
        }
    }

    private void Pulsate()
    {
        // With an original scale of 1, the text eases from 1.2 back to 1 over _pulsateTime.
        StartCoroutine(FastTween.Tween(
            _originalScale.x * _pulsateAmount,
            _originalScale.x,
            _pulsateTime,
            f => { _text.rectTransform.localScale = _originalScale * f; },
            TweenEases.EaseType.easeInOutCubic,
            null,
            true));
    }
}
