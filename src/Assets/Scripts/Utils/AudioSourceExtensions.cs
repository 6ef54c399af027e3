using MideRel.Utils;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class AudioSourceExtensions
    {
        // Tweens the volume from one value to another over the duration (seconds of game time).
        public static Coroutine FadeVolume(this AudioSource audioSource, float fromVolume, float toVolume, float duration)
        {
            return JBMonoHelper.HelperGameObject.StartCoroutine(FastTween.Tween(fromVolume, toVolume, duration, volume =>
            {
                if (audioSource != null)
                {
                    audioSource.volume = volume;
                }
            }));
        }
    }
}
