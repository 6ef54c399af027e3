/*
 * An area ability that stuns each unit handed over by the base class for _stunDuration seconds,
 * with lag compensation enabled. On clients it spawns an electric-shock effect under the owner's
 * model, scaled to the ability's actual range.
 */
using CobraNewtonsoft.Json;
using UnityEngine;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using Assets.Scripts.Abilities.Base;


namespace Assets.Scripts.Abilities
{
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    public class AreaStunAbility : BaseAreaOfEffectAbility
    {
        /// <summary>
        /// This has no JsonProperty, so under OptIn serialization JSON leaves it at its inspector
        /// value.
        /// </summary>
        [Tooltip("How long should units be stunned for")]
        [Range(.1f, 5f)]
        [SerializeField]
        private float _stunDuration = 2.0f;

        protected override bool ShouldLagCompensate
        {
            get
            {
                return true;
            }
        }

        protected override void ActivateLogicOnUnitInRange(BaseUnit unit)
        {
            AbilityUtil.ApplyStunOnEnemy(OwningBaseUnit, unit, this, _stunDuration);
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
           if (EffectManager.Instance == null || OwningBaseUnit == null)
                return;
            // The effect is placed at the local origin under the owner's model, and its scale
            // follows PhysicsCastData.ActualRange.
            EffectManager.Instance.SpawnNetworkedScaledEffect(EffectType.ElectricShock, Vector3.zero, PhysicsCastData.ActualRange, OwningBaseUnit.IsMine, Quaternion.identity, OwningBaseUnit.VisualController.Model);

        }
    }
}
