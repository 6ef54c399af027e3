using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using EaseType = Assets.Scripts.Utils.TweenEases.EaseType;

namespace Assets.Scripts.Utils
{
    // Coroutine tweens: run one with StartCoroutine or yield it. Each frame the value between start and end at the
    // eased progress is passed to onValueChanged; the end value is passed last, then endCallback runs. Time is
    // scaled game time unless ignoreTimeScale is set.
    public static class FastTween
    {
        public static IEnumerator Tween(float start, float end, float tweenTime, Action<float> onValueChanged,
            EaseType easeType = EaseType.linear, Action endCallback = null, bool ignoreTimeScale = false)
        {
            return Run(tweenTime, easeType, endCallback, ignoreTimeScale, t => onValueChanged(Mathf.Lerp(start, end, t)));
        }

        // Whole numbers (counters). start and end are double, not int, so that a call with int literals and a float
        // callback (Tween(0, 1, time, f => ...)) still resolves to the float tween above.
        public static IEnumerator Tween(double start, double end, float tweenTime, Action<int> onValueChanged,
            EaseType easeType = EaseType.linear, Action endCallback = null, bool ignoreTimeScale = false)
        {
            return Run(tweenTime, easeType, endCallback, ignoreTimeScale, t => onValueChanged((int)Math.Round(start + (end - start) * t)));
        }

        public static IEnumerator Tween(Vector3 start, Vector3 end, float tweenTime, Action<Vector3> onValueChanged,
            EaseType easeType = EaseType.linear, Action endCallback = null, bool ignoreTimeScale = false)
        {
            return Run(tweenTime, easeType, endCallback, ignoreTimeScale, t => onValueChanged(Vector3.Lerp(start, end, t)));
        }

        public static IEnumerator Tween(Color start, Color end, float tweenTime, Action<Color> onValueChanged,
            EaseType easeType = EaseType.linear, Action endCallback = null, bool ignoreTimeScale = false)
        {
            return Run(tweenTime, easeType, endCallback, ignoreTimeScale, t => onValueChanged(Color.Lerp(start, end, t)));
        }

        // Tweens the alpha of the image's color.
        public static IEnumerator FadeUiImage(Image image, float fromAlpha, float toAlpha, float tweenTime,
            EaseType easeType = EaseType.linear, Action endCallback = null, bool ignoreTimeScale = false)
        {
            return Tween(fromAlpha, toAlpha, tweenTime, alpha =>
            {
                if (image == null)
                {
                    return;
                }

                Color color = image.color;
                color.a = alpha;
                image.color = color;
            }, easeType, endCallback, ignoreTimeScale);
        }

        private static IEnumerator Run(float tweenTime, EaseType easeType, Action endCallback, bool ignoreTimeScale, Action<float> apply)
        {
            float elapsed = 0f;
            while (elapsed < tweenTime)
            {
                apply(TweenEases.Ease(easeType, elapsed / tweenTime));
                yield return null;
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            }

            apply(TweenEases.Ease(easeType, 1f));

            if (endCallback != null)
            {
                endCallback();
            }
        }
    }
}
