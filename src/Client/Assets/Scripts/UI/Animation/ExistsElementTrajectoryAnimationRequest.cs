/*
 * Request that flies an existing Transform instead of spawning prefab copies.
 */
using UnityEngine;

namespace Cobra.Script.UI.Animation
{
    public class ExistsElementTrajectoryAnimationRequest : BaseTrajectoryAnimationRequest
    {
        public Transform ElementToAnimate { get; set; }
    }
}
