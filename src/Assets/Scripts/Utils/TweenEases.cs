using UnityEngine;

namespace Assets.Scripts.Utils
{
    // Easing curves for FastTween: map the linear progress of a tween (0..1) to the eased progress.
    public static class TweenEases
    {
        public enum EaseType
        {
            linear,
            easeInOutQuad,
            easeInCubic,
            easeInOutCubic,
            easeOutExpo,
            easeInOutCirc
        }

        public static float Ease(EaseType easeType, float t)
        {
            t = Mathf.Clamp01(t);
            switch (easeType)
            {
                case EaseType.easeInOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case EaseType.easeInCubic:
                    return t * t * t;
                case EaseType.easeInOutCubic:
                    return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
                case EaseType.easeOutExpo:
                    return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case EaseType.easeInOutCirc:
                    return t < 0.5f
                        ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f
                        : (Mathf.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f) / 2f;
                default:
                    return t;
            }
        }
    }
}
