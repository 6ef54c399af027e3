/*
 * Keeps a unit's physics body inert until a client calls Animate, which turns physics on and
 * launches it with the impulse stored earlier plus a random spin.
 */
using Beebyte.Obfuscator;
using UnityEngine;

namespace Assets.Scripts.Units.Controllers
{
    [NoNeedToSkip]
    public class UnitRagdoll : MonoBehaviour
    {
        private Collider _collider;
        public Vector3? StoredVelocity { get; private set; }

        private Rigidbody _rigidbody;

        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody>();
            _rigidbody.isKinematic = true;

            _collider = GetComponent<Collider>();
            _collider.enabled = false;
        }

        public void SetForce(Vector3 force)
        {
            StoredVelocity = force;
        }

        public void Animate()
        {
            // Servers, and calls made before SetForce, do nothing.
            if (!WelrenexNetworkManager.IsClient || StoredVelocity == null)
                return;

            _rigidbody.isKinematic = false;
            _rigidbody.useGravity = true;
            _collider.enabled = true;
            _rigidbody.AddForce(StoredVelocity.Value, ForceMode.Impulse);
            // The spin around z grows with the impulse size: magnitude 5 and Random.value 0.5 give
            // 0.5*5*16 = 40.
            _rigidbody.AddTorque(0, 0, Random.value * StoredVelocity.Value.magnitude * 16.0f);
        }
    }
}
