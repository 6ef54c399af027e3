/*
 * Runs a monster ground smash that strikes several points in a line in front of the unit, one
 * after another, with each hit weaker than the last. On activation, the server starts SmashDamage,
 * which applies sphere damage at each point after an initial delay. Clients start SmashFx, which
 * places one rock animator per point and steps a crack animator through its stages on the same
 * timetable. Both coroutines find each point with GetSmashPosition and subtract
 * GetActivationRemoteDelay from their first wait. While the effect plays, the animators are
 * detached from their parent, and they are put back after the out animations finish.
 */
using System;
using System.Collections;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using Themes;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    [RequireComponent(typeof(PhysicsCastData))]
    public class MonsterSmashAbility : BaseMonsterDamageAbility
    {
        /// <summary>
        /// Indexed by smash number in SmashFx and HandleRockFormationAnimation, so the array needs
        /// at least _smashAmount entries.
        /// </summary>
        [Tooltip("The animators controlling each rock formation animation")] [SerializeField]
        private Animator[] _rockFormationAnimators;

        [Tooltip("The animator controlling the crack")] [SerializeField]
        private Animator _crackAnimator;

        /// <summary>
        /// Each of these, and each particle renderer below, gets the current theme's colour
        /// material once in Start.
        /// </summary>
        [SerializeField] private MeshRenderer[] _themeDependentMeshRenderers;
        [SerializeField] private ParticleSystem[] _themeDependentParticleSystems;

        private PhysicsCastData _physicsCastData;
        private Transform _animatorOriginalParent;
        /// <summary>
        /// Captured from the model's rotation in ActivateClientEffects and applied to the crack and
        /// every rock, so the visuals keep the facing the unit had at activation even if it turns
        /// afterwards.
        /// </summary>
        private Quaternion _smashRotation;

        /// <summary>
        /// Subtracted once per index, so smash i deals (1 - i * decay) * Damage: with 0.2 the three
        /// default smashes deal 100%, 80% and 60% of Damage.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField]
        [JsonProperty]
        [Tooltip("The amount of damage drop between smash intervals in accumilating percentage")]
        private float _smashDamageDecay = .2f;

        [Range(0f, 2f)]
        [Tooltip("The delay the first explosion")]
        [JsonProperty]
        [SerializeField]
        private float _initialDelay = 1f;

        [Range(0f, 2f)]
        [JsonProperty]
        [Tooltip("The delay between each smash explosion")]
        [SerializeField]
        private float _smashDelay = 0.4f;

        [Range(0f, 10f)]
        [Tooltip("The duration the effect is visible before removing it")]
        [SerializeField]
        private float _smashLifetime = 3f;

        [Range(0f, 10f)]
        [SerializeField]
        [Tooltip("The duration of the longest out animation")]
        private float _maxOutAnimationDuration = 3f;

        /// <summary>
        /// SmashFx starts each rock's In animation this long before the matching damage tick and
        /// crack trigger, which is why its waits are offset by this value.
        /// </summary>
        [Tooltip("How long before the each damage iteration should we trigger the rock animation")]
        [SerializeField]
        [Range(0f, 1f)]
        private float _rockFormationPretriggerDuration = 0.2f;

        [Range(1, 5)]
        [JsonProperty]
        [SerializeField]
        private int _smashAmount = 3;

        [Tooltip("The space between smash positions")]
        [JsonProperty]
        [Range(0, 12)]
        [SerializeField]
        private float _interSmashDistance = 6.5f;

        [Tooltip("The maximum distance to shake the screen for other units")] [SerializeField]
        private float _maxShakeDistance = 50f;

        [SerializeField] private float _shakeForce = 0.06f;

        /// <summary>
        /// Distance from the unit to the centre of the last smash, which is CastDistanceFromOrigin
        /// + (_smashAmount - 1) * _interSmashDistance; with the defaults that is the cast distance
        /// plus 13. The crack is scaled by it so it spans the whole line.
        /// </summary>
        public float TotalSmashLength
        {
            get { return GetSmashPosition(_smashAmount - 1, Vector3.zero, Vector3.forward).magnitude; }
        }

        protected override void Start()
        {
            base.Start();
            _physicsCastData = GetComponent<PhysicsCastData>();
            // Remembered so SetAnimatorsParent can return the crack and rocks to this parent once
            // the effect ends.
            _animatorOriginalParent = _crackAnimator.transform.parent;
            SetupThemeMaterials();
        }

        private void SetupThemeMaterials()
        {
            for (var i = 0; i < _themeDependentMeshRenderers.Length; i++)
            {
                var themeDependentMeshRenderer = _themeDependentMeshRenderers[i];
                themeDependentMeshRenderer.material = ThemeManager.ThemeMaterials.Color;
            }

            for (var i = 0; i < _themeDependentParticleSystems.Length; i++)
            {
                // Particle systems are recoloured through their Renderer component, which holds
                // the material.
                var themeDependentMeshRenderer = _themeDependentParticleSystems[i].GetComponent<Renderer>();
                themeDependentMeshRenderer.material = ThemeManager.ThemeMaterials.Color;
            }
        }

        private IEnumerator SmashDamage()
        {
            // The same remote delay is subtracted in SmashFx, which keeps the damage ticks and the
            // crack triggers on one timetable.
            yield return new WaitForSeconds(_initialDelay - GetActivationRemoteDelay());

            // Origin and direction are read after the delay, so the whole line is laid out from
            // where the unit stands when the first hit is due.
            var forward = OwningBaseUnit.transform.forward;
            var from = OwningBaseUnit.transform.position;

            for (var smashIndex = 0; smashIndex < _smashAmount; smashIndex++)
            {
                var currentSmashPosition = GetSmashPosition(smashIndex, from, forward);
                var damage = GetSmashDamage(smashIndex);
                // Each smash is a sphere with the cast data's radius, centred on its point along
                // the line and dealing that index's decayed damage.
                DamageManager.ApplyExplosiveDamage(this, currentSmashPosition, _physicsCastData.SphereRadius,
                    damage, 643375616,
                    OwningBaseUnit);
                // The wait also follows the last smash, where it only postpones the end of the
                // coroutine.
                yield return new WaitForSeconds(_smashDelay);
            }
        }

        private IEnumerator SmashFx()
        {
            // Read before any wait, so the visuals are laid out from the unit's position at
            // activation.
            var forward = OwningBaseUnit.transform.forward;
            var from = OwningBaseUnit.transform.position;

            yield return new WaitForSeconds(
                _initialDelay - GetActivationRemoteDelay() - _rockFormationPretriggerDuration);
            // Detaching keeps the crack and rocks fixed in world space while the unit moves; they
            // are reattached only after the out animations.
            SetAnimatorsParent(null);
            _crackAnimator.transform.position = from;
            _crackAnimator.transform.localScale = Vector3.one * TotalSmashLength;
            _crackAnimator.transform.rotation = _smashRotation;

            for (var smashIndex = 0; smashIndex < _smashAmount; smashIndex++)
            {
                var currentSmashPosition = GetSmashPosition(smashIndex, from, forward);
                var rockFormationAnimator = HandleRockFormationAnimation(smashIndex, currentSmashPosition);

                // Camera shake runs only when there is a local player with a unit, and its
                // strength falls off with distance up to _maxShakeDistance.
                if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null)
                    CameraShake.instance.ShakeByDistance(rockFormationAnimator.transform, _shakeForce,
                        _maxShakeDistance, 0.008f);

                // After this wait the crack stage fires, at the moment the matching damage tick is
                // due.
                yield return new WaitForSeconds(_rockFormationPretriggerDuration);

                HandleCrackAnimation(smashIndex);
                if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit)
                    CameraShake.instance.ShakeByDistance(transform, _shakeForce,
                        _maxShakeDistance, 0.008f);

                // This is the rest of the smash delay, so each pass of the loop takes exactly
                // _smashDelay.
                yield return new WaitForSeconds(_smashDelay - _rockFormationPretriggerDuration);
            }

            // With the defaults and no remote delay: the first wait is 0.8 s, the loop takes 3 ×
            // 0.4 = 1.2 s, and this wait is 3 − 1 − 1.2 + 0.2 = 1.0 s. The Out triggers therefore
            // fire at 3.0 s, which equals _smashLifetime.
            yield return new WaitForSeconds(_smashLifetime - _initialDelay - _smashDelay * _smashAmount +
                                            _rockFormationPretriggerDuration);

            // Only the first _smashAmount rocks were triggered In, so only those get Out.
            for (var i = 0; i < _smashAmount; i++)
            {
                _rockFormationAnimators[i].TrySetTrigger(
                    AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Out]);
            }

            _crackAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Out]);
            // The detached animators stay in place for the longest out animation before they are
            // reattached.
            yield return new WaitForSeconds(_maxOutAnimationDuration);
            SetAnimatorsParent(_animatorOriginalParent);
        }

        private Animator HandleRockFormationAnimation(int smashIndex, Vector3 currentSmashPosition)
        {
            var rockFormationAnimator = _rockFormationAnimators[smashIndex];
            rockFormationAnimator.transform.position = currentSmashPosition;
            rockFormationAnimator.transform.rotation = _smashRotation;
            rockFormationAnimator.TrySetTrigger(
                AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.In]);
            return rockFormationAnimator;
        }

        /// <summary>
        /// Only indices 0 to 2 map to crack stages. Any other index logs an error and passes
        /// trigger 0 to TrySetTrigger.
        /// </summary>
        private void HandleCrackAnimation(int smashIndex)
        {
            var trigger = 0;
            switch (smashIndex)
            {
                case 0:
                    trigger = AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.SmashCrack1];
                    break;
                case 1:
                    trigger = AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.SmashCrack2];
                    break;
                case 2:
                    trigger = AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.SmashCrack3];
                    break;
                default:
                    Debug.LogErrorFormat(
                        "Smash FX got out of range smash index (length: {0}, requested index: {1})",
                        _smashAmount, smashIndex);
                    break;
            }

            _crackAnimator.TrySetTrigger(trigger);
        }

        /// <summary>
        /// Passing null detaches the crack and every rock animator to world space; passing the
        /// stored parent reattaches them.
        /// </summary>
        private void SetAnimatorsParent(Transform parent)
        {
            foreach (var animator in _rockFormationAnimators)
            {
                animator.transform.SetParent(parent);
            }

            _crackAnimator.transform.SetParent(parent);
        }

        /// <summary>
        /// Damage runs only on the server; clients get the visuals through ActivateClientEffects.
        /// </summary>
        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
        {
            if (!isServer)
                return;
            StartCoroutine(SmashDamage());
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            OwningBaseUnit.VisualController.ModelAnimator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[
                AnimatorConsts.AnimatorParameterName.Smash]);
            // This must be set before SmashFx starts, because the coroutine applies it to every
            // animator.
            _smashRotation = OwningBaseUnit.VisualController.Model.transform.rotation;
            StartCoroutine(SmashFx());
        }

        private Vector3 GetSmashPosition(int smashIndex, Vector3 position, Vector3 forward)
        {
            // The points lie along forward, starting CastDistanceFromOrigin from the origin and
            // spaced _interSmashDistance apart; index 2 with the default spacing sits 13 units
            // beyond index 0.
            return position + forward * (_physicsCastData.CastDistanceFromOrigin + smashIndex * _interSmashDistance);
        }

        private float GetSmashDamage(int smashIndex)
        {
            // Without an owning monster, every smash deals a flat 1 and the decay is ignored.
            if (OwnerMonster == null)
            {
                return 1;
            }
            return (1 - smashIndex * _smashDamageDecay) * Damage;
        }

        private void OnDrawGizmosSelected()
        {
            // Fetched here because the editor draws gizmos without Start having run.
            _physicsCastData = GetComponent<PhysicsCastData>();
            for (var index = 0; index < _smashAmount; index++)
            {
                var smashPosition = GetSmashPosition(index, transform.position, transform.forward);
                var smashDamage = GetSmashDamage(index);
                // Opacity follows the damage fraction, so with the defaults the spheres fade
                // through 1.0, 0.8 and 0.6.
                Gizmos.color = new Color(1, 0, 0, smashDamage / Damage);
                Gizmos.DrawSphere(smashPosition, _physicsCastData.SphereRadius);
            }
        }
    }
}
