/*
 * Abstract base for unit components. It finds its BaseUnit lazily and holds back start-up hooks
 * until a player controller exists: on clients it waits for the local player controller, and on
 * the server it waits for the unit's own controller. Subclasses override the empty hooks.
 */
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Controllers {
	public abstract class BaseUnitController : NetworkBehaviour {
		private BaseUnit _owner;

		public BaseUnit Owner {
			get {
				// The this != null test uses Unity's check for destroyed objects, so a destroyed
				// controller does not call GetComponent.
				if (_owner == null && this != null) {
					_owner = GetComponent<BaseUnit>();
				}

				return _owner;
			}
		}

		protected virtual void Awake() {
			Owner.FlaggedAsLocalPlayerUnit += OnFlaggedAsLocalPlayerUnit;
		}

		protected virtual void OnDestroy() {
			// Removes the handler from the static event so a destroyed controller is not called
			// back.
			PlayerControllerClient.LocalPlayerControllerAssigned -= OnStartClientWithLocalPlayerControllerAssigned;
		}

		public override void OnStartClient() {
			base.OnStartClient();

			// Need to wait for local player controller
			if (PlayerControllerClient.Me != null) {
				OnStartClientWithLocalPlayerControllerAssigned();
			}
			else {
				// Removing the handler before adding it keeps at most one subscription if
				// OnStartClient runs more than once.
				PlayerControllerClient.LocalPlayerControllerAssigned -= OnStartClientWithLocalPlayerControllerAssigned;
				PlayerControllerClient.LocalPlayerControllerAssigned += OnStartClientWithLocalPlayerControllerAssigned;
			}
		}

		public override void OnStartServer() {
			base.OnStartServer();

			if (Owner.PlayerController != null) {
				OnStartServerWithPlayerControllerAssigned();
			}
			else {
				Owner.PlayerControllerAssigned += OnPlayerControllerAssignedServer;
			}
		}

		private void OnPlayerControllerAssignedServer(BasePlayerController basePlayerController) {
			OnStartServerWithPlayerControllerAssigned();
		}

		protected virtual void OnStartServerWithPlayerControllerAssigned() {
		}

		protected virtual void OnStartClientWithLocalPlayerControllerAssigned() {
		}

		protected virtual void OnFlaggedAsLocalPlayerUnit() {
		}
	}
}
