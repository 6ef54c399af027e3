/*
 * Start and end positions and a destroy-on-arrival flag shared by the trajectory requests that
 * UiElementTrajectoryAnimator flies.
 */
using UnityEngine;

namespace Cobra.Script.UI.Animation
{
    public abstract class BaseTrajectoryAnimationRequest
    {
        protected BaseTrajectoryAnimationRequest()
        {
        }

        public Vector3 FromPosition { get; set; }
        public Vector3 ToPosition { get; set; }
        public bool DestroyWhenTargetReached { get; set; }
    }
}
