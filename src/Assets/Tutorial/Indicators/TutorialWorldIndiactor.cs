using System;
using UnityEngine;

namespace Tutorial.Indicators
{
    /// <summary>
    /// A world indicator which will follow an transform
    /// </summary>
    public class TutorialWorldIndiactor : MonoBehaviour
    {
        private Transform _followTarget;

        public event Action<TutorialWorldIndiactor> Destroyed;

        private void OnDestroy()
        {
            // Notifies listeners, then drops all subscribers so none are kept alive by this
            // object.
            Destroyed.SafeInvoke(this);
            Destroyed = null;
        }

        /// <summary>
        /// Sets up the tutorial world indicator to follow a transform
        /// </summary>
        /// <param name="target">The transform to follow</param>
        /// <param name="size">The size of the indicator</param>
        public void Setup(Transform target, float size = 1f)
        {
            // The size multiplies the current scale, so repeated calls compound. For example,
            // calling Setup twice with 2 gives 4 times the original scale.
            transform.localScale = transform.localScale * size;
            _followTarget = target;
            this.enabled = true;
        }

        // Update is called once per frame in case the target will change positions
        void LateUpdate()
        {
            // Stays in place until Setup is called, or when the target has been destroyed.
            if (_followTarget == null)
            {
                return;
            }

            transform.position = _followTarget.transform.position;
        }
    }
}
