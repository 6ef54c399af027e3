using UnityEngine;

namespace Assets.Scripts.Units
{
    /// <summary>
    /// This class is a transient, temporary class to override the unsmoothened speed ministep animation.
    /// In the future we could simplify the model MonsterModelAnimation, or fix it, relevant for all
    /// monsters.
    ///
    /// The walk cycle animation as is accelerates when it is rendered at a higher frame rate.
    /// In other words the animation frames gets "stretched" over a timeinterval defined by the
    /// current framerate.
    ///
    /// Increasing the fps when moving decreases the renerate and speeds up the animation.
    ///
    /// Decreasing fps, and thus rendering framerate, while moving slows down the animation, as more
    /// renderings is required to compute the intended frames.
    ///
    /// In other words we could just decrease the time between animation frames, to counter the effect.
    /// This approach is taken in the future, at the moment of testing, we just decreased the
    /// effect of accelerating the walk cycle.
    ///
    /// Before: regardless of fps, this was the effect: 
    /// the more units you have, the faster it wently way off pace compared to physical displacement.
    ///
    /// After: play animation slightly slower than anticipated by physically displced unit:
    /// The feet does not appear to glide, only a minor effect, and we are not going crazy :-)
    /// 
    /// </summary>
    public class MechazillaModel : MonsterModel
    {
        #region Members

        /// <summary>
        /// Scales the movement ratio. The default 0.1 plays the walk cycle at a tenth of the ratio.
        /// </summary>
        [SerializeField]
        [Tooltip("Acceleration multiplier applied to walk cycle animation")]
        private float _movementSpeedMultiplier = 0.1f;

        #endregion

        protected override float CalculateMovementSpeed()
        {
            var deltaPosition = Vector3.Distance(transform.position, _previousPosition);
            // The ratio is the distance actually moved divided by the distance expected this
            // frame. For example, moving 0.05 with speed 5 and deltaTime 0.02 gives 0.05 / 0.1 =
            // 0.5, and times 0.1 gives 0.05. A speed of zero gives infinity, or NaN when the unit
            // also did not move.
            var animationSpeed = deltaPosition / (_unit.MovementController.CalculatedMovementSpeed * Time.deltaTime) * _movementSpeedMultiplier;
            
            return animationSpeed;
        }
    }
}
