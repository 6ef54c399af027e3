namespace Assets.Scripts.Weapons
{
    using Assets.Scripts.Data;
    using Assets.Scripts.Managers;
    using Beebyte.Obfuscator;
    using CobraNewtonsoft.Json;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.Networking;

    /// <summary>
    /// Serialized opt-in, so only the fields marked JsonProperty below take part in JSON.
    /// </summary>
    [JsonObject(memberSerialization: MemberSerialization.OptIn), Skip]
    public class Mine : Trap
    {
        [SerializeField, JsonProperty] LayerMask _damageMask;

        [JsonProperty]
        [Tooltip("Dynamic damage of explosion (with falloff)")]
        [SerializeField] DynamicDamageAmount _blastDamage;

        [SerializeField, JsonProperty]
        [Tooltip("Radius of explosion")]
        float _blastRadius = 0.5f;

        [Server]
        protected override void OnServerTrapActivated()
        {
            // The blast runs in a coroutine so that it happens after the short delay in Explode
            // rather than inside the activation call.
            StartCoroutine(Explode());
        }

        [Server]
        protected override void OnServerTrapDestroyed()
        {
            // Destroying the mine also makes it explode, through the same path as a normal
            // activation.
            OnServerTrapActivated();
        }


        /// <summary>
        /// This exists in order to work around certain issues in the network order of things happening
        /// when a mine has collided with the unit and then gets destroyed (explode) realizing the colliding unit
        /// because it is destroyed causes null reference exceptions
        /// </summary>
        [Server]
        IEnumerator Explode()
        {
            // Waits a few frames' worth of time so the colliding unit's own handling finishes
            // before the blast and destroy.
            yield return new WaitForSeconds(0.05f);

            // Damage is centred on transform.position, while the effect below uses
            // GetExplosionPosition, which subclasses may offset.
            DamageManager.ApplyExplosiveDamage(BaseAbility, transform.position, _blastRadius, _blastDamage.CalculatedDamage, (int)_damageMask, Owner);

            if (EffectManager.Instance != null)
            {
                //Instantiate on clients
                Vector3 pos = GetExplosionPosition();
                // Without an owner an empty NetworkInstanceId is sent.
                EffectManager.Instance.PlayEffectOnClients(EffectType.Explosion, pos, _blastRadius, 0, Owner ? Owner.netId : new NetworkInstanceId());
            }

            // The trap is removed only after damage and the effect have been issued.
            DestroyTrap();
        }

        protected virtual Vector3 GetExplosionPosition()
        {
            return transform.position;
        }
    }
}
