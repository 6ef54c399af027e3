/*
 * Holds back the projectile of a tap artillery ability until the unit's lift animation finishes.
 * Start hooks the model animator's exit behaviour, whose callback raises a throw flag.
 * PreActivationAnimation clears that flag, adds a speed aura and triggers the lift, and
 * PostActivationAnimation triggers the toss. The spawn request waits in a coroutine for the flag,
 * spawns through the base class, then removes the aura one second later.
 */
namespace Assets.Scripts.Weapons
{
    using System.Collections;
    using AnimatorScripts;
    using Beebyte.Obfuscator;
    using CobraNewtonsoft.Json;
    using Types;
    using UnityEngine;
    using UnityEngine.Networking;

    [Skip, JsonObject(memberSerialization: MemberSerialization.OptIn)]
	public class PavementTossAbility : ActivatedTapArtilleryProjectileWeapon
    {
        private bool _shouldThrow;
        
		protected override void Start()
		{
			base.Start();

            if (OwningBaseUnit == null || OwningBaseUnit.VisualController.ModelAnimator == null)
            {
                Debug.LogError("Null owning base unit or model animator on pavement toss ability");
                return;
            }
            
            // GetBehaviour returns the first such behaviour on the animator. The event name it
            // passes is ignored, so any exit it reports releases the throw.
            OnExitStateMachineBehaviour exitBehaviour = OwningBaseUnit.VisualController.ModelAnimator.GetBehaviour<OnExitStateMachineBehaviour>();

            if (exitBehaviour == null)
            {
                Debug.LogError("Could not locate animator OnExit state machine behaviour on pavement toss ability");
                return;
            }

            exitBehaviour.OnStateExitAction += OnPavementTossPreReleaseExit;
		}

		protected override void PreActivationAnimation()
        {
            base.PreActivationAnimation();

            // Nothing changes unless the ability is waiting for a tap.
            if (!IsListeningToTap)
            {
                return;
            }
            
            OwningBaseUnit.TemporalStatModifiers.AddAuraEffect(TemporalStatModifierType.Speed, 0);

            // Cleared here so the coroutine waits for the exit that follows this lift.
            _shouldThrow = false;
            OwningBaseUnit.VisualController.ModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.PavementLift]);
		}

		protected override void PostActivationAnimation()
        {
            base.PostActivationAnimation();
            OwningBaseUnit.VisualController.ModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.PavementToss]);
		}
        
        private void OnPavementTossPreReleaseExit(string eventName)
        {
            _shouldThrow = true;
        }

		protected override void InstansiateProjectile(NetworkConnection ownerNetworkConnection)
        {
            StartCoroutine(ThrowPavement(ownerNetworkConnection));
        }

        private IEnumerator ThrowPavement(NetworkConnection ownerNetworkConnection)
        {
            // Polls once per frame until the animator exit sets the flag.
            while (!_shouldThrow)
            {
                yield return null;
            }
            
            base.InstansiateProjectile(ownerNetworkConnection);
            yield return new WaitForSeconds(1);
            OwningBaseUnit.TemporalStatModifiers.RemoveAuraEffect(TemporalStatModifierType.Speed, 0);
            
        }
    }
}
