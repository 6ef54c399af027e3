/*
 * Adds rage visuals on top of SelfBuffAbility. It plays the ability animation, sets the model's
 * Rage flag and tints the fresnel colour. After BuffDuration, a promise clears the Rage flag.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Abilities
{
	public class InfernoRageAbility : SelfBuffAbility
	{
		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{
			BaseAbilityModel.ActivateAnimation(AnimatorConsts.AnimatorParameterName.Play);

			OwningBaseUnit.VisualController.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.Rage, true);
			OwningBaseUnit.VisualController.BaseUnitModel.MaterialController.SetMaterialProperty(
				MaterialProperty.FresnelColor,
				BaseAbilityModel.EffectColor);
			// Clears the Rage flag after the buff's duration, by promise rather than by tick.
			PromiseUtils.WaitFor(BuffDuration).Done(OnRageEnded);
		}

		private void OnRageEnded()
		{
			OwningBaseUnit.VisualController.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.Rage, false);
		}
	}
}
