/*
 * On activation, plays the spit animation and the warmup particles. If the weapon model is an
 * AcidSpitModel, it then starts a coroutine that shoots a droplet at the aim point after
 * _activationDelayTime.
 */
using Assets.Scripts.AbilityModels;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    public class AcidSpitWeapon : ActivatedTapArtilleryProjectileWeapon
    {
        private AcidSpitModel _acidSpitModel;

        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            OwningBaseUnit.VisualController.ModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Spit);
            BaseWeaponModel.ActivateWarmupParticleSystems(_activationDelayTime);

            // The cast model is cached on first use. If the model is not an AcidSpitModel, the
            // field stays null and the droplet is skipped on every activation.
            if (_acidSpitModel == null)
            {
                _acidSpitModel = BaseWeaponModel as AcidSpitModel;
                if (_acidSpitModel == null)
                    return;
            }

            // The droplet gets the aim point, its flat distance from the unit, and the same travel
            // time the artillery crosshair derives from FireSpeed and MinimumFireTimeOfTravel.
            StartCoroutine(_acidSpitModel.ShootDropletDelayed(AimPosition, Vector3.Distance(AimPosition, OwningBaseUnit.transform.position), global::ArtilleryCrosshair.GetProjectileTravelTime(OwningBaseUnit.transform.position, AimPosition, FireSpeed, MinimumFireTimeOfTravel), _activationDelayTime));
        }
    }
}
