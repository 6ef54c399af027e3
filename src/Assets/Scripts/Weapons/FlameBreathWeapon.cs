/*
 * Extends the timed flamethrower so that, when the owner's model is a bruiser, the flame breath
 * visual is rescaled according to who is viewing it.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Weapons
{
    [Skip, JsonObject(MemberSerialization.OptIn)]
    public class FlameBreathWeapon : DurationFlamethrowerWeapon
    {
        /// <inheritdoc />
        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            base.ActivateClientEffects(input);

            var bruiserModelRaw = OwningBaseUnit.VisualController.BaseUnitModel as BruiserModel;

            // Only a bruiser model has the flame breath transform, so other models are left
            // unscaled.
            if (bruiserModelRaw == null)
            {
                return;
            }

            // The scale is 1 by default. The owner sees the Self multiplier. Viewers with no local
            // player or unit yet, or with an army unit, see the Army multiplier. Any other local
            // unit keeps 1.
            float newMultiplayer = 1;
            if (isMine)
            {
                newMultiplayer = EffectManager.Instance.BruiserFlameBreathScaleMultiplayerSelf;
            }
            else if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null || (PlayerControllerClient.Me.Unit != null && PlayerControllerClient.Me.Unit.Type.IsArmyUnitType()))
            {
                newMultiplayer = EffectManager.Instance.BruiserFlameBreathScaleMultiplayerArmy;
            }

            bruiserModelRaw.FlameBreathTransform.localScale = Vector3Util.One * newMultiplayer;
        }
    }
}
