/*
 * On the server, once a connection begins observing, changes to the unit's states are forwarded to
 * the owning player's client. There, each change is replayed into the client's own states handler.
 */
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using Assets.Scripts.Units.State;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Units.Network {
	/// <summary>
	/// Holds shared network behaviour between local units and local player units
	/// </summary>
	[NoNeedToSkip]
	public class LocalNetworkedUnit : BaseNetworkedUnit {

		protected override void OnConnectionBeganObservingInternal(NetworkConnection networkConnection) {
			base.OnConnectionBeganObservingInternal(networkConnection);
			// This runs for every observing connection; removing first keeps a single
			// subscription, so each change is sent once.
			BaseUnit.StatesHandler.UnitStateChanged -= OnUnitStateChanged;
			BaseUnit.StatesHandler.UnitStateChanged += OnUnitStateChanged;
		}

		void OnUnitStateChanged(bool didAdd, UnitState state) {
			PlayerControllerServer playerControllerServer = BaseUnit.PlayerController.ServerController;
			// Bots or players without a client connection have nobody to receive the targeted
			// call.
			if (playerControllerServer == null || playerControllerServer.IsBot || playerControllerServer.connectionToClient == null) {
				return;
			}
			TargetUnitStateChanged(playerControllerServer.connectionToClient, didAdd, state);
		}

		[TargetRpc(channel = 0)]
		void TargetUnitStateChanged(NetworkConnection connection, bool didAdd, UnitState unitState) {
			// A listen-server host shares the server's handler, which already holds this change.
			if (isServer) {
				return;
			}
			if (didAdd) {
				BaseUnit.StatesHandler.AddUnitState(unitState.Type, unitState.AffectingAbility, unitState.AffectingUnitId, -1);
			} else {
				BaseUnit.StatesHandler.RemoveUnitState(unitState.Type, unitState.AffectingAbility, unitState.AffectingUnitId, false);
			}
		}

		protected override void InternalUpdate () {
		}

		protected override void OnDestroy () {
			base.OnDestroy();

			// Init can fail before BaseUnit is set, leaving it null.
			if (BaseUnit != null && BaseUnit.StatesHandler != null) {
				BaseUnit.StatesHandler.UnitStateChanged -= OnUnitStateChanged;
			}
		}
	}
}
