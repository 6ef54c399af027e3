/*
 * An effect that adds uniform scaling and a collision plane set to ground height. It also shows a
 * decal just above the ground, then fades the decal's _TintColor alpha to zero after a delay and
 * recycles itself.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.FX;
using Assets.Scripts.Utils;
using Types;
using UnityEngine;
using MideRel.Extensions;

public class Explosion : BaseEffect
{
    private float _explosionScale = 1;

    [SerializeField]
    private MeshRenderer _decal;
    [SerializeField]
    private float _decalInitialAlpha = 0.5f;
    [SerializeField]
    private float _decalDecayTime;
    [SerializeField]
    private float _decalDecayDelay;

    [Tooltip("The transform used by particle system as collision plane - will be set to ground height when the effect plays")]
    [SerializeField]
    private Transform _collisionPlane;

    public float ExplosionScale 
    {
        get {
            return _explosionScale;
        }
        set {
            _explosionScale = value;

            // The setter scales the whole object uniformly. For example, 2 doubles every axis.
            gameObject.transform.localScale = Vector3.one * value;
        }
    }

    public override void Play()
    {
        base.Play();
        if (_collisionPlane != null)
        {
            _collisionPlane.SetPositionY(0);
        }

        if (_decal)
        {
            _decal.gameObject.SetActive(true);
            Vector3 pos = _decal.transform.position;
            // 0.1 keeps the decal slightly above ground height.
            pos.y = 0.1f;
            _decal.transform.position = pos;
            StartCoroutine(FadeOutDecal());
        }
    }

    private IEnumerator FadeOutDecal()
    {
        yield return new WaitForSeconds(_decalDecayDelay);
        Material mat = _decal.material;
        Color color = mat.GetColor("_TintColor");
        // Tweens the alpha from its initial value to 0 over the decay time and keeps the tint's
        // RGB unchanged.
        yield return FastTween.Tween(_decalInitialAlpha, 0, _decalDecayTime, delegate(float f) {
            color.a = f; 
            mat.SetColor("_TintColor", color);
        }, TweenEases.EaseType.linear);
        Recycle();
    }

    /// <summary>
    /// This override does not call base.ResetObject, so it only restores the decal's alpha.
    /// </summary>
    protected override void ResetObject()
    {
        if (_decal)
        {
            Material mat = _decal.material;
            Color color = mat.GetColor("_TintColor");
            color.a = _decalInitialAlpha;
            mat.SetColor("_TintColor", color);
        }
    }
}
