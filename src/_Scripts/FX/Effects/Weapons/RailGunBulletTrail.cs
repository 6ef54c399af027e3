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

        [SerializeField]
        private float _fadeDelayTime = 1f;
        [SerializeField]
        private float _fadeOutTime = 0.5f;

        #endregion Fields And Properties

        #region Unity Methods

        private void Awake()
        {
            _lineRenderer = GetComponent<LineRenderer>();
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
            // Change material based on who owns the trail
            if (isRemoteProjectile)
            {
                transform.localScale *= EffectManager.Instance.RemoteEffectScaleMultiplier;
                _lineRenderer.sharedMaterial = EffectManager.Instance.RemoteBulletMaterial;
            }
            else
            {
                _lineRenderer.sharedMaterial = EffectManager.Instance.LocalBulletMaterial;
            }

            yield return new WaitForSeconds(_fadeDelayTime);

            yield return FastTween.Tween(1f, 0f, _fadeOutTime, FadeOut);

            Recycle();
        }

        private void FadeOut(float alpha)
        {
            Color lineTrailTintColor = _lineRenderer.material.GetColor("_TintColor");
            lineTrailTintColor.a = alpha;
            _lineRenderer.material.SetColor("_TintColor", lineTrailTintColor);
        }

        protected override void ResetObject()
        {
        }

        #endregion Internal Methods
    }
}
