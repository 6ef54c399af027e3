/*
 * Forwards Unity physics contacts to subscribers of Collided. Both CharacterController hits and
 * trigger entries report the other collider, and OnDestroy drops every subscriber.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Units.Controllers
{
    public class UnitCollisionHandler : MonoBehaviour
    {
        public event Action<Collider> Collided;

        private void OnControllerColliderHit(ControllerColliderHit hit)
        {
            Collided.SafeInvoke(hit.collider, true);
        }

        private void OnTriggerEnter(Collider other)
        {
            Collided.SafeInvoke(other, true);
        }

        private void OnDestroy()
        {
            Collided = null;
        }
    }
}
