/*
 * Applies the serialized UI effects to whichever unit the local player controls, and clears them
 * when that unit becomes null. Setup happens in stages: Awake listens for the server start and for
 * the local controller being assigned, and only the assignment starts listening for unit changes.
 * An instance that is not a client destroys its parent object once the server starts.
 */
using Assets.Scripts.FX;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class LocalPlayerFollowingEffectsManager : MonoBehaviour
    {
        [SerializeField] private BaseUnitUiEffect[] _unitUiEffects;
        
        private BaseUnit _targetUnit;

        private void Awake()
        {
            // Removing the handler before adding it keeps it from being attached twice.
            WelrenexNetworkManager.Instance.ServerStarted -= OnServerStarted;
            WelrenexNetworkManager.Instance.ServerStarted += OnServerStarted;
            
            PlayerControllerClient.LocalPlayerControllerAssigned -= OnLocalPlayerControllerAssigned;
            PlayerControllerClient.LocalPlayerControllerAssigned += OnLocalPlayerControllerAssigned;
        }

        private void OnDestroy()
        {
            // The network manager instance can be null during teardown, so it is checked before
            // unsubscribing.
            if(WelrenexNetworkManager.Instance != null)
            {
                WelrenexNetworkManager.Instance.ServerStarted -= OnServerStarted;
            }
            PlayerControllerClient.LocalPlayerControllerAssigned -= OnLocalPlayerControllerAssigned;
            BasePlayerController.UnitSet -= OnUnitSet;
        }

        private void OnServerStarted()
        {
            // The handler detaches itself, so only the first server start is handled.
            WelrenexNetworkManager.Instance.ServerStarted -= OnServerStarted;
            
            if (!WelrenexNetworkManager.IsClient)
            {
                Destroy(transform.parent.gameObject);
            }
        }

        private void OnLocalPlayerControllerAssigned()
        {
            // The assignment is handled once, and OnUnitSet is removed before being added so this
            // instance holds a single subscription.
            PlayerControllerClient.LocalPlayerControllerAssigned -= OnLocalPlayerControllerAssigned;
            BasePlayerController.UnitSet -= OnUnitSet;
            
            BasePlayerController.UnitSet += OnUnitSet;
        }
        
        private void OnUnitSet(BaseUnit unit)
        {
            _targetUnit = unit;
            
            if(_targetUnit == null)
            {
                ResetFollowingAndEffects();
            }
            else
            {
                SetFollowingAndEffects();
            }
        }

        private void ResetFollowingAndEffects()
        {
            foreach (var uiEffect in _unitUiEffects)
            {
                uiEffect.ClearEffect();
            }
        }
        private void SetFollowingAndEffects()
        {
            // The effects receive the unit only once the promise resolves, and _targetUnit is read
            // inside the callback, so a later OnUnitSet call in the meantime supplies its newer
            // unit.
            PromiseUtils.WaitForEndOfFrame(1).Then(() =>
            {
                foreach (var uiEffect in _unitUiEffects)
                {
                    uiEffect.SetUnit(_targetUnit);
                }
            });
        }
    }
}
