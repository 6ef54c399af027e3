/*
 * Server-side trap that, when triggered, freezes every unit found in a sphere around it and then
 * removes itself. On activation it runs a sphere query on the ground plane under the trap, using
 * its SphereCollider radius. It passes each BaseUnit found to the shared freeze helper with this
 * trap's amount, duration and cap, and plays an icicle effect on each one. It then plays a
 * slow-area effect and destroys the trap. Destruction without activation plays an explosion effect
 * instead. Each server method logs a warning and returns when no server is active.
 */
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    /// <summary>
    /// Trap which slows the unit it hits
    /// </summary>
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class SlowTrap : Trap
    {
        #region Fields

        /// <summary>
        /// Seconds the freeze lasts; this is also the duration of every effect this trap plays.
        /// </summary>
        [SerializeField, Tooltip("Duration of effect"), JsonProperty] 
        private float _effectDuration = 3f;

        /// <summary>
        /// Freeze applied per hit, passed to the freeze helper together with the cap below.
        /// </summary>
        [Tooltip("The amount of freeze (Stacking)"), SerializeField, JsonProperty, Range(0.01f, 1f)]
        private float _freezeAmount = 1;

        [SerializeField, Tooltip("Maximum freeze power from the trap"), Range(0.01f, 1f), JsonProperty]
        private float _maxFreezeAmount = 1;

        /// <summary>
        /// Icicle scale for monster-type units; all other unit types use the minion scale.
        /// </summary>
        [SerializeField, Tooltip("Scaling to apply to icicles effect for a monster target"), Range(0, 5f)]
        private float _monsterIcicleScale = 1 ;

        [SerializeField, Tooltip("Scaling to apply to icicles effect for a minion target"), Range(0, 5f)]
        private float _minionIcicleScale = 0.5f;

        #endregion

        #region Methods

        /// <inheritdoc />
        [Server]
        protected override void OnServerTrapActivated()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.SlowTrap::OnServerTrapActivated()' called on client");
                return;
            }

            // Unity's overloaded null check catches a trap whose object was already destroyed, so
            // it is not slowed or destroyed a second time.
            if (!this || !this.gameObject)
            {
                return;
            }

            // The slow is applied before the trap is destroyed, while its transform and collider
            // can still be read.
            this.ApplySlowEffect();
            this.TryPlayEffectOnClient(EffectType.SlowArea);

            this.DestroyTrap();
        }

        /// <inheritdoc />
        [Server]
        protected override void OnServerTrapDestroyed()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.SlowTrap::OnServerTrapDestroyed()' called on client");
                return;
            }

            if (!this || !this.gameObject)
            {
                return;
            }

            this.TryPlayEffectOnClient(EffectType.Explosion);
            this.DestroyTrap();
        }

        /// <summary>
        /// Sends the effect to the owner
        /// </summary>
        /// <param name="effectType">The type of effect to send to clients</param>
        [Server]
        private void TryPlayEffectOnClient(EffectType effectType)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.SlowTrap::TryPlayEffectOnClient(EffectType)' called on client");
                return;
            }

            if (EffectManager.Instance == null)
            {
                return;
            }

            // Without an owner, the effect is sent with an empty NetworkInstanceId instead of
            // reading netId from a null owner.
            if (this.Owner == null)
            {
                EffectManager.Instance.PlayEffectOnClients(effectType, this.transform.position, 1f, this._effectDuration, new NetworkInstanceId());
                return;
            }

            EffectManager.Instance.PlayEffectOnClients(effectType, this.transform.position, 1f, this._effectDuration, this.Owner.netId);
        }

        /// <summary>
        /// Apply a slow effect on enemies
        /// </summary>
        [Server]
        private void ApplySlowEffect()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.SlowTrap::ApplySlowEffect()' called on client");
                return;
            }

            // Y is zeroed so the query sits on the ground plane, whatever height the trap is at.
            Vector3 targetPos = new Vector3(this.transform.position.x, 0f, this.transform.position.z);

            // The radius is read from the SphereCollider, so the trap needs one or this line
            // throws; the layer mask is passed as an integer.
            Collider[] colliders = PhysicsCastingUtil.SphereCast(targetPos, this.GetComponent<SphereCollider>().radius, 16777472);

            // A null or empty result means nothing was in range, and no icicle effects are played.
            if (colliders == null || colliders.Length == 0)
            {
                return;
            }

            for (int i = 0; i < colliders.Length; i++)
            {
                Collider col = colliders[i];
                // Colliders without a BaseUnit component are skipped.
                BaseUnit unit = col.GetComponent<BaseUnit>();

                if (unit != null)
                {
                    AbilityUtil.ApplyAbilityFreezeEffectOnEnemy(this.Owner, unit, this.BaseAbility, this._freezeAmount, this._effectDuration, this._maxFreezeAmount);

                    // With the default values, a monster gets scale 1 and a minion gets 0.5.
                    float scale = unit.Type.IsMonsterUnitType() ? this._monsterIcicleScale : this._minionIcicleScale;

                    EffectManager.Instance.PlayEffectOnClients(EffectType.Icicles, unit.transform.position, scale, this._effectDuration, this.netId);
                }
            }
        }

        #endregion
    }
}
