using UnityEngine;

namespace Assets.Scripts.Weapons
{
    /// <summary>
    /// A line connecting two <see cref="EnergyPylon"/>s to visualize the connection
    /// </summary>
    public class PylonConnector : MonoBehaviour
    {
        #region Fields

        private EnergyPylon _a;
        private EnergyPylon _b;

        #endregion

        #region Methods

        /// <summary>
        /// Setup this connector with two <see cref="EnergyPylon"/>s it's conneting
        /// </summary>
        /// <param name="a">Pylon A</param>
        /// <param name="b">Pylon B</param>
        public void Setup(EnergyPylon a, EnergyPylon b)
        {
            // A connector needs both ends, so a missing pylon removes the connector instead of
            // leaving a dangling line.
            if (a == null || b == null)
            {
                // Connection is invalid
                Destroy(this.gameObject);
                return;
            }

            Vector3 direction = b.ConnectorHookTransform.position - a.ConnectorHookTransform.position;
            // The connector is parented to A's hook so it moves with A. Its right axis is turned
            // toward B, and its X scale is set to the distance between the hooks.
            this.transform.SetParent(a.ConnectorHookTransform);
            this.transform.localPosition = Vector3.zero;
            this.transform.right = direction.normalized;
            this.transform.localScale = new Vector3(direction.magnitude, transform.position.y, 1);

            // Both pylons are subscribed because losing either one ends the connection.
            a.Destroyed += this.OnConnectedPylonDestroyed;
            b.Destroyed += this.OnConnectedPylonDestroyed;

            // The pylons are kept only so the handler can unsubscribe from both.
            _a = a;
            _b = b;
        }

        private void OnConnectedPylonDestroyed()
        {
            Destroy(this.gameObject);

            // Unity defers Destroy to the end of the frame, so unsubscribing afterwards still
            // runs. Removing both handlers stops a second call when the other pylon is destroyed
            // later.
            _a.Destroyed -= this.OnConnectedPylonDestroyed;
            _b.Destroyed -= this.OnConnectedPylonDestroyed;
        }

        #endregion
    }
}
