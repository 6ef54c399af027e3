/*
 * An emitter weapon that lays slowing trails: each spawned activator is a FreezeTrail given the
 * trail lifetime and the slow settings, while one particle system shows the trail. Start matches
 * particle lifetime to trail lifetime and stops the effect; firing switches it to looping play,
 * and stopping emission turns looping off and stops it.
 */
using Assets.Scripts.Utils;
using CobraNewtonsoft.Json;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Assets.Scripts.Weapons
{
    [Beebyte.Obfuscator.Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class FreezeTrailWeapon : BaseEmitterWeapon
    {
        [SerializeField]
        private ParticleSystem _freezeParticleSystem;
        
        [JsonProperty, SerializeField, Range(0f, 1f)]
        [Tooltip("The amount of speed in percentage to deduct from collided target")]
        private float _speedReductionAmount = 0.5f;

        [JsonProperty, SerializeField, Range(0.1f, 10f)]
        [Tooltip("The amount of time this effect should apply")]
        private float _speedReductionDuration = 3f;
        
        protected override void Start()
        {
            base.Start();
            var particleSystemMainModule = _freezeParticleSystem.main;
            // Particles then last as long as a single trail's lifetime value.
            particleSystemMainModule.startLifetime = _singleTrailLifeTime;
            StopTrailEffects();
        }

        protected override void FireWeapon(bool isFirstExecution, Networking.V2.Player.PlayerInputCommandInput input)
        {
            base.FireWeapon(isFirstExecution, input);
            PlayTrailEffects();
        }

        private void PlayTrailEffects()
        {
            var particleSystemMainModule = _freezeParticleSystem.main;
            // Looping must be on before Play, or the system would end after one cycle while the
            // weapon keeps firing.
            particleSystemMainModule.loop = true;
            _freezeParticleSystem.Play();
        }
        
        private void StopTrailEffects()
        {
            var particleSystemMainModule = _freezeParticleSystem.main;
            // Stop keeps already emitted particles until their lifetime ends, so the trail fades
            // rather than vanishing.
            particleSystemMainModule.loop = false;
            _freezeParticleSystem.Stop();
        }

        protected override void StopEmit()
        {
            base.StopEmit();
            StopTrailEffects();
        }

        protected override void SpawnActivator()
        {
            // The prefab must be a FreezeTrail for this cast; Spawn gets the lifetime and Init the
            // slow values.
            var freezeTrail = (FreezeTrail) Instantiate(_baseActivatorPrefab, FirePosition, FireRotation);
            freezeTrail.Spawn(_singleTrailLifeTime);
            freezeTrail.Init(_speedReductionAmount, _speedReductionDuration);
        }
    }
}
