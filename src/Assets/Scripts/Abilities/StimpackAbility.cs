/*
 * Plays the client-side visuals of a self-buff ability. On activation, if the ability has a visual
 * effect, it starts two coroutines that both run for the buff duration. One passes the three
 * serialized tuning values to the unit model's stimpack effect, and the other runs the ability
 * model's while-active particle systems.
 */
using Assets.Scripts.AbilityModels;
using Assets.Scripts.Networking.V2.Player;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using MideRel.Extensions;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class StimpackAbility : SelfBuffAbility
    {
        [SerializeField]
        [Tooltip("The stimpack ability effect fresnel strength")]
        private float _effectFresnelStrength = 0.55f;

        [SerializeField]
        [Tooltip("The stimpack ability effect fresnel loop duration")]
        private float _effectFresnelLoopDuration = 0.75f;

        [SerializeField]
        [Tooltip("The stimpack ability effect uv offset additive opacity")]
        private float _effectUvOffsetAdditiveOpacity = 0.85f;

        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            // Returning here starts neither coroutine, so neither the model effect nor the
            // particle systems play.
            if (!HasVisualEffect)
            {
                return;
            }

            StartCoroutine(OwningBaseUnit.VisualController.BaseUnitModel.ActivateStimpackEffect(BuffDuration,
                _effectFresnelStrength, _effectFresnelLoopDuration, _effectUvOffsetAdditiveOpacity));

            StartCoroutine(BaseAbilityModel.ActivateWhileActiveParticleSystems(BuffDuration));
        }
    }
}
