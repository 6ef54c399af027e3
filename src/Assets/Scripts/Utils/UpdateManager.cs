/*
 * A singleton that relays the sibling PreUpdateManager's pre-update callback as its own
 * OnPreUpdate event, so subscribers attach here. Destroying the singleton drops every subscriber.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    [RequireComponent(typeof(PreUpdateManager))]
    public class UpdateManager : MonoSingleton<UpdateManager>
    {
        public event Action OnPreUpdate;

        protected override void InternalInit()
        {
            PreUpdateManager preUpdateManager = GetComponent<PreUpdateManager>();
            // Hooked once at init; this event is the only source that raises OnPreUpdate.
            preUpdateManager.OnPreUpdate += OnPreUpdateCalled;
        }

        protected override void InternalOnDestroy()
        {
            Cleanup();
        }

        private void Cleanup()
        {
            OnPreUpdate = null;
        }

        private void OnPreUpdateCalled()
        {
            ActionExtensions.SafeInvoke(OnPreUpdate, true);
        }
    }
}
