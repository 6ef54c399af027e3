/*
 * Makes activation a two-step action. The first activation enters artillery mode on the owning
 * unit's ArtilleryController, and the next one leaves that mode and fires through the base weapon.
 */
using Assets.Scripts.Networking.V2.Player;
using CobraNewtonsoft.Json;

namespace Assets.Scripts.Weapons
{
    [JsonObject(MemberSerialization.OptIn)]
    [Beebyte.Obfuscator.Skip]
    public class ActivatedArtilleryProjectileWeapon : ArtilleryProjectileWeapon
    {
        public override bool TryActivate(bool isFirstExecution, PlayerInputCommandInput input = null)
        {
            if (!OwningBaseUnit.ArtilleryController.IsArtilleryMode)
                return ActivateArtilleryMode();
            return FireArtillery(isFirstExecution, input);
        }

        private bool FireArtillery(bool isFirstExecution, PlayerInputCommandInput input)
        {
            // The mode is cleared before firing, so even if base.TryActivate fails, the next
            // activation starts again at the first step.
            OwningBaseUnit.ArtilleryController.SetArtilleryMode(false);
            return base.TryActivate(isFirstExecution, input);
        }

        private bool ActivateArtilleryMode()
        {
            // The cooldown gates only entry into artillery mode; while it is not ready, activation
            // returns false and nothing changes.
            if(!Cooldown.IsReady) return false;
            OwningBaseUnit.ArtilleryController.SetArtilleryMode(true);
            return true;
        }
    }
}
