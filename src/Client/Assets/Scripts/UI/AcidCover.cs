/*
 * Singleton overlay that flashes an Image: Activate enables it and fades it from alpha 1 to 0 over
 * the given duration with a configurable ease, then disables it. The image starts disabled at
 * init. Each Activate first stops any fade still running.
 */
using Assets.Scripts.Utils;
using static Assets.Scripts.Utils.TweenEases;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI {
    [RequireComponent(typeof(Image))]
    public class AcidCover : MonoSingleton<AcidCover> {
        private Image _acidCoverImage;
        [SerializeField] private EaseType _fadeOutEaseType = EaseType.easeInCubic;

        protected override void InternalInit() {
            _acidCoverImage = GetComponent<Image>();
            _acidCoverImage.enabled = false;
        }

        protected override void InternalOnDestroy() {
        }

        public void Activate(float duration) {
            StopAllCoroutines();
            _acidCoverImage.enabled = true;
            StartCoroutine(FastTween.FadeUiImage(_acidCoverImage, 1f, 0f,
                duration, _fadeOutEaseType, () => { _acidCoverImage.enabled = false; }, false));
        }
    }
}
