/*
 * Grows the grenade model during flight and shrinks it back before impact, on top of the inherited
 * artillery motion: the uniform scale is the range's x value at launch and landing and its y value
 * at the midpoint.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Assets.Scripts.Weapons
{
    public class GrenadeProjectile : ArtilleryProjectile
    {
        [Tooltip("The transform of the model we will manipulate scale on")]
        [SerializeField]
        private Transform _modelTransform;
        
        [Tooltip("The scale range we will tween the model by - first value is minimum scale, first value is maximum scale")]
        [SerializeField]
        private Vector2 _scaleRange = new Vector2(1f, 2f);

        protected override void ProjectileTweenProgress(float progress, Vector3 startPosition, Vector3 target, Vector3 center)
        {
            base.ProjectileTweenProgress(progress, startPosition, target, center);
            // Triangle ramp: progress 0.25 gives 1 - |0.5 - 1| = 0.5, so a (1, 2) range scales to
            // 1.5.
            var increasingDecreasingProgress = 1 - Mathf.Abs(2 * progress - 1); 
            var scale = _scaleRange.x + (_scaleRange.y - _scaleRange.x) * increasingDecreasingProgress;
            _modelTransform.localScale = Vector3.one * scale;
        }
    }
}
