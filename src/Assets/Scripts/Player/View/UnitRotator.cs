/*
 * Spins the first child of this object around its Y axis at 20 degrees per second, fetching that
 * child on the first Update and rotating from the next one.
 */
using UnityEngine;

namespace Assets.Scripts.UI
{
    // ReSharper disable once CheckNamespace
    public class UnitRotator : MonoBehaviour
    {
        private Transform _target;
        private readonly Vector3 _rotationVector3 = new Vector3(0, 20, 0);

        // ReSharper disable once UnusedMember.Local
        public void Update()
        {
            if ( _target == null)
            {
                GetTargetTransform();
                return;
            }

            _target.Rotate(_rotationVector3 * Time.deltaTime);
        }

        private void GetTargetTransform()
        {
            // GetChild(0) throws when this object has no children.
            _target = transform.GetChild(0);
        }
    }
}
