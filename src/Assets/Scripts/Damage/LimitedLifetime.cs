/*
 * Ends an object's life a set number of seconds after Start, on the server only. An object with a
 * Damageable is killed through it, so its death events run. Any other object is destroyed,
 * network-wide when it has a NetworkIdentity.
 */
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Damage
{
    /// <summary>
    /// Will destroy its gameObject after the set lifetime is over
    /// or call <see cref="Damageable.Kill()"/> on a possible <see cref="Damageable"/>-component
    /// </summary>
    [JsonObject]
    public class LimitedLifetime : MonoBehaviour
    {
        [Range(1, 20)] 
        [SerializeField] 
        [JsonProperty]
        protected float Lifetime = 5f;

        protected virtual void Start()
        {
            if (WelrenexNetworkManager.IsServer)
            {
                // The method is named by string, so renaming LifetimeEnded silently stops the
                // timer.
                Invoke("LifetimeEnded", Lifetime);
            }
        }

        protected void LifetimeEnded()
        {
            Damageable damageable = GetComponent<Damageable>();
            if (damageable != null)
            {
                // A dead Damageable is skipped; Kill would otherwise still clear its
                // invulnerability flag.
                if (!damageable.IsAlive)
                    return;

                damageable.Kill();
            }
            else
            {
                NetworkIdentity networkIdentity = GetComponent<NetworkIdentity>();
                if (networkIdentity != null)
                    NetworkServer.Destroy(this.gameObject);
                else
                    Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            CancelInvoke();
        }
    }
}
