using UnityEngine;

namespace Cobra.Interaction
{
    /// <summary>
    /// Spins its transform around a local axis while enabled (AutoTurret turns its barrel this way while it has a target).
    /// </summary>
    public class Rotator : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The local axis to spin around")]
        private Vector3 _axis = Vector3.forward;

        [SerializeField]
        [Tooltip("The spin speed, in degrees per second")]
        private float _degreesPerSecond = 720f;

        private void Update()
        {
            transform.localRotation *= Quaternion.AngleAxis(_degreesPerSecond * Time.deltaTime, _axis);
        }
    }
}
