/*
 * Each frame, copies a followed transform's x and z onto this object while keeping its own height.
 * Follow sets the target and enables the component, and the component disables itself once the
 * target is null or destroyed.
 */
using UnityEngine;

namespace Assets.Scripts.FX
{
    public class BlobShadow : MonoBehaviour
    {

        private Transform _targetTransform;

        public void Follow(Transform targetTransform)
        {
            _targetTransform = targetTransform;
            enabled = true;
        }

        private void Update()
        {
            if (_targetTransform == null)
            {
                enabled = false;
                return;
            }

            Vector3 targetPosition = _targetTransform.position;
            targetPosition.y = transform.position.y;
            transform.position = targetPosition;
        }
    }
}
