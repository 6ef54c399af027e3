/*
 * Client-side armor visuals. It plays the ability model's animation, tints the owner's fresnel
 * with the effect color and sets the animator's Armor bool. After BuffDuration seconds, a promise
 * clears that bool.
 */
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    public class ArmorAbility : SelfBuffAbility
    {
        protected override void ActivateClientEffects(Networking.V2.Player.PlayerInputCommandInput input)
        {
            BaseAbilityModel.ActivateAnimation(AnimatorConsts.AnimatorParameterName.Play, false);
            OwningBaseUnit.VisualController.BaseUnitModel.MaterialController.SetMaterialProperty(MaterialProperty.FresnelColor, BaseAbilityModel.EffectColor);
            OwningBaseUnit.VisualController.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.Armor, true);
            PromiseUtils.WaitFor(BuffDuration).Done(OnArmorEnded);
        }

        private void OnArmorEnded()
        {
            OwningBaseUnit.VisualController.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.Armor, false);
        }
    }
}
