/*
 * Draws a rail gun shot as a straight line from start to target, fades it out, then returns it to
 * its pool. Fire sets the two end points and starts a coroutine. The coroutine resets scale and
 * per-renderer overrides, picks the local or remote material and scale from the effect manager,
 * waits a delay, tweens the tint alpha from 1 to 0 and recycles the trail. Fading goes through a
 * MaterialPropertyBlock, so the shared material itself is left unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Utils;

namespace Assets.Scripts.FX
{
    [RequireComponent(typeof(LineRenderer))]
    public class RailGunBulletTrail : BaseBulletTrail
    {
        #region Fields And Properties

        private LineRenderer _lineRenderer;
        private MaterialPropertyBlock _propertyBlock;
        private Vector3 _originalScale;

        [SerializeField]
        private float _fadeDelayTime = 1f;
        [SerializeField]
        private float _fadeOutTime = 0.5f;

        #endregion Fields And Properties

        #region Unity Methods

        private void Awake()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            _propertyBlock = new MaterialPropertyBlock();
            // Each shot restores or multiplies this Awake scale, so repeated remote shots do not
            // compound the multiplier.
            _originalScale = transform.localScale;
        }


        #endregion Unity Methods

        #region API

        public override void Fire(Vector3 start, Vector3 target, bool isRemoteProjectile)
        {
            _lineRenderer.SetPosition(0, start);
            _lineRenderer.SetPosition(1, target);

            StartCoroutine(FadeTrail(isRemoteProjectile));
        }

        #endregion API

        #region Internal Methods

        private IEnumerator FadeTrail(bool isRemoteProjectile)
        {
            transform.localScale = _originalScale;
            // Clearing the block removes the alpha left from a previous fade, since pooled trails
            // are reused.
            _propertyBlock.Clear();
            _lineRenderer.SetPropertyBlock(_propertyBlock);

            // Change material based on who owns the trail
            if (isRemoteProjectile)
            {
                transform.localScale = _originalScale * EffectManager.Instance.RemoteEffectScaleMultiplier;
                _lineRenderer.sharedMaterial = EffectManager.Instance.RemoteBulletMaterial;
            }
            else
            {
                _lineRenderer.sharedMaterial = EffectManager.Instance.LocalBulletMaterial;
            }

            yield return new WaitForSeconds(_fadeDelayTime);

            // Example with the defaults: full alpha for 1 second, then a fade over 0.5 seconds,
            // and recycling about 1.5 seconds after firing.
            yield return FastTween.Tween(1f, 0f, _fadeOutTime, FadeOut);

            Recycle();
        }

        private void FadeOut(float alpha)
        {
            // The color is read from the shared material on each step and only its alpha is
            // overridden, so the trail keeps the material's tint.
            Color lineTrailTintColor = _lineRenderer.sharedMaterial.GetColor("_TintColor");
            lineTrailTintColor.a = alpha;
            // Reading the block first keeps any other overrides already set on this renderer.
            _lineRenderer.GetPropertyBlock(_propertyBlock);
            _propertyBlock.SetColor("_TintColor", lineTrailTintColor);
            _lineRenderer.SetPropertyBlock(_propertyBlock);
        }

        protected override void ResetObject()
        {
        }

        #endregion Internal Methods
    }
}
