/*
 * A flamethrower variant whose client effects also set the unit model's flak-shooting animation
 * trigger. On units not owned by the local player, it also plays the weapon model's muzzle
 * particles. All damage behaviour is inherited.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    [Skip, JsonObject(MemberSerialization.OptIn)]
    public class FlakCannon : FlamethrowerWeapon
    {
        protected override void ActivateClientEffects(PlayerInputCommandInput input = null)
        {
            base.ActivateClientEffects(input);

            OwningBaseUnit.VisualController.ModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.ShootFlak]);

            if (OwningBaseUnit != null && !OwningBaseUnit.IsMine)
            {
                BaseWeaponModel.ActivateMuzzleParticleSystems();
            }
        }
    }
}
