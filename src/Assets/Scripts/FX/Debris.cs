/*
 * Fires Collided with its position on the first collision, then clears the handlers and disables
 * itself. The enabled check is needed because Unity also sends collision messages to disabled
 * scripts.
 */
using System;
using UnityEngine;
using Image = UnityEngine.UI.Image;

namespace Assets.Scripts.FX
{
    public class DebrisCollisionHandler : MonoBehaviour
    {
        public event Action<Vector3> Collided;

        private void OnCollisionEnter()
        {
            if (!enabled)
                return;

            Collided.SafeInvoke(transform.position, true);
            Collided = null;
            enabled = false;
        }
    }
}
