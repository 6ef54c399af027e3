using System.Collections;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units.Network.Remote;
using Assets.Scripts.Units.State;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Network {
	/// <summary>
	/// Holds shared network behaviour between local units and remote units
	/// </summary>
	[NetworkSettings(channel = 0, sendInterval = 0.4f)]
	[RequireComponent(typeof(NetworkConnectionDataControl))]
	public abstract class BaseNetworkedUnit : NetworkBehaviour, INetworkBehaviour {
		
		/// <summary>
		/// On clients the hook replaces the plain field write, so OwningUnitIdSyncVarChanged must
		/// store the new value itself.
		/// </summary>
		[SyncVar(hook = "OwningUnitIdSyncVarChanged")]
		uint _owningUnitIdSyncVar;

		Damageable Damageable { get; set; }
		protected BaseUnit BaseUnit { get; private set; }

		bool _isInit = false;
		Coroutine _findLocalObjectCoroutine;

		/// <summary>
		/// Implement this to act as the regular Update loop. This will run under the Client FixedUpdate loop.
		/// </summary>
		[Client]
		protected abstract void InternalUpdate ();

		/// <summary>
		/// Stores the newly synced owning unit Id.
		/// </summary>
		[Client]
		protected virtual void OwningUnitIdSyncVarChanged(uint newUnitId) {
			if (!NetworkClient.active) {
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.BaseNetworkedUnit::OwningUnitIdSyncVarChanged(System.UInt32)' called on server");
				return;
			}
			_owningUnitIdSyncVar = newUnitId;
		}

		/// <returns>True if it should continue executing the Init() code, false otherwise</returns>
		protected virtual bool Init () {
			// Init runs at most once. Any later call returns false, even if the first call
			// succeeded, so overrides must stop when base returns false.
			if (_isInit) {
				return false;
			}

			// Set before validation, so a failed Init is never retried. This guard also stops the
			// host from subscribing twice when Init is reached from both server and client paths.
			_isInit = true;
			if (transform.parent == null) {
				Debug.LogError("BaseNetworkedUnit expects to be nested under a gameobject.");
				return false;
			}
			
			BaseUnit = transform.parent.GetComponent<BaseUnit>();
			if (BaseUnit == null) {
				Debug.LogError("BaseNetworkedUnit expects to be nested under a BaseUnit.");
				return false;
			}
			Damageable = BaseUnit.GetComponent<Damageable>();
			if (Damageable == null) {
				Debug.LogError("BaseNetworkedUnit expects its BaseUnit to have a Damageable component.");
				return false;
			}

			// Subscribed once, because of the _isInit guard.
			BaseUnit.FlaggedAsLocalPlayerUnit += BaseUnitOnFlaggedAsLocalPlayerUnit;
			
			return true;
		}

		protected virtual void OnDestroy() {
			if (_findLocalObjectCoroutine != null) {
				NetworkUtil.StopFindLocalClientObject(_findLocalObjectCoroutine);
				_findLocalObjectCoroutine = null;
			}

			if (Damageable != null) {
				Damageable.Died -= DamageableOnDied;
			}
		}

		/// <summary>
		/// Initialises the unit on the server, listens for its death and syncs the owning unit Id.
		/// </summary>
		public override void OnStartServer () {
			base.OnStartServer();

			// need this here to allow the server to assign BaseUnit properly when spawned from map
			Init();

			// Only the server listens for death. Clients learn of it through the Rpc methods
			// below. OnDestroy removes this handler.
			Damageable.Died += DamageableOnDied;
			
			//sync values that need synced immediately
			_owningUnitIdSyncVar = BaseUnit.netId.Value;
		}

		[TargetRpc(channel = 0)]
		void TargetSyncPlayerState(NetworkConnection connection, UnitState[] unitStates) {
			// A listen-server host already holds these states. Adding them again would duplicate
			// them.
			if (isServer) {
				return;
			}
			foreach (UnitState unitState in unitStates) {
				BaseUnit.StatesHandler.AddUnitState(unitState.Type, unitState.AffectingAbility, unitState.AffectingUnitId, -1);
			}
		}
		
		/// <summary>
		/// Server learns of a Damageable having died.
		/// Transmit to all clients if the Damageable had a ragdoll network object.
		/// </summary>
		[Server]
		void DamageableOnDied (Damageable damageable) {
			if (!NetworkServer.active) {
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Network.BaseNetworkedUnit::DamageableOnDied(Damageable)' called on client");
				return;
			}
			// A death on an inactive or destroyed object is not sent to clients.
			if (gameObject == null || !gameObject.activeInHierarchy) {
				return;
			}
			// A ragdoll without a stored velocity falls back to a plain death, so clients never
			// receive a force that was not set.
			if (BaseUnit.DeathController.Ragdoll == null || BaseUnit.DeathController.Ragdoll.StoredVelocity == null ) {
				RpcClientDied();
			} else {
				RpcClientRagdollDied(BaseUnit.DeathController.Ragdoll.StoredVelocity.Value);
			}
		}

		/// <summary>
		/// Binds the associated remote networked unit to a player connection.
		/// 
		/// Only gets called on the server.
		/// 
		/// This kicks off the process of observer assignments.
		/// Note: This gets called sometime after the object was actually spawned on the server.
		///       Hooking into On*Server type events here might have unpredictable results. preferably use events which are invoked on the client.
		/// </summary>
		/// <param name="connection">The connection that the unit is assigned to, clients on this connection will see the unit, this only matter for remote units</param>
		/// <param name="isReconnecting">In case the player is reconnecting to an already running game, will handle each unit differently</param>
		[Server]
		public void BindToPlayerConnection (NetworkConnection connection, bool isReconnecting = false) {
			if (!NetworkServer.active) {
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Network.BaseNetworkedUnit::BindToPlayerConnection(UnityEngine.Networking.NetworkConnection,System.Boolean)' called on client");
				return;
			}
			ObserverManager observerManager = GetComponent<ObserverManager>();
			// Each new observer gets the current unit states through this event.
			observerManager.ConnectionBeganObserving += OnConnectionBeganObserving;

            NetworkConnectionDataControl connectionDataControl = GetComponent<NetworkConnectionDataControl>();

			// Local units only set up the connection. Remote units also run Init here, and army
			// types get a view area manager.
			if (this is LocalNetworkedUnit) {
				connectionDataControl.Setup(false, connection);
			} else if (this is RemoteNetworkedUnit) {
				connectionDataControl.Setup(true, connection);
				Init();
				// Only added on the first bind, so a reconnect does not attach a second manager.
				if (!isReconnecting && BaseUnit.Type.IsArmyUnitType()) {
					gameObject.AddComponent<NetworkObserverViewAreaManager>();
				}
			} else {
				Debug.LogError("BaseNetworkUnit bound to Unit which isn't remote or local.", gameObject);
			}

			// only rebuild observers for things that we want to persist between sessions (i.e. not projectiles and armies)
			if (isReconnecting) {
				GetComponent<NetworkIdentity>().RebuildObservers(true);
			}
		}

		[Server]
		void OnConnectionBeganObserving(NetworkConnection networkConnection) {
			if (!NetworkServer.active) {
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Network.BaseNetworkedUnit::OnConnectionBeganObserving(UnityEngine.Networking.NetworkConnection)' called on client");
				return;
			}

			// wait until gameobject is active before sending initial states
			gameObject.WaitForGameObjectActive(5f)
				.Done(() => StartCoroutine(OnConnectionBeganObservingDelayedHandling(networkConnection)));
		}

		IEnumerator OnConnectionBeganObservingDelayedHandling(NetworkConnection networkConnection) {
			yield return null;

			// With no states, no Rpc is sent.
			if (BaseUnit.StatesHandler.UnitStates.Count > 0) {
				TargetSyncPlayerState(networkConnection, BaseUnit.StatesHandler.UnitStates.ToArray());
			}

			OnConnectionBeganObservingInternal(networkConnection);
		}
	
		protected virtual void OnConnectionBeganObservingInternal(NetworkConnection networkConnection) {
		}
		
		/// <summary>
		/// Start finding the owning unit based on the synced unit Id.
		/// </summary>
		[Client]
		public override void OnStartClient () {
			if (!NetworkClient.active) {
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.BaseNetworkedUnit::OnStartClient()' called on server");
				return;
			}
			base.OnStartClient();

			// setting and validating player type is code shared for clients and listen-server host
			if (isServer) {
				return;
			}

			// The handle is kept so OnDestroy can stop the search if this object goes away first.
			_findLocalObjectCoroutine = NetworkUtil.FindLocalClientObject(new NetworkInstanceId(_owningUnitIdSyncVar), ParentUnitFoundCallback, 6, 0.5f);
		}

		/// <summary>
		/// Unit was found and this object should now be parented under it.
		/// </summary>
		[Client]
		void ParentUnitFoundCallback (GameObject ownerGameobject) {
			if (!NetworkClient.active) {
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.BaseNetworkedUnit::ParentUnitFoundCallback(UnityEngine.GameObject)' called on server");
				return;
			}
			// Cleared before the null check, so OnDestroy never stops a search that has already
			// finished, even a failed one.
			_findLocalObjectCoroutine = null;
			if (ownerGameobject == null) {
				Debug.LogError("Can't find BaseNetworkedUnit's owning unit.\n_owningUnitIdSyncVar: " + _owningUnitIdSyncVar + "\nThis: " + name, gameObject);
				return;
			}

			// Must come before Init, which reads BaseUnit from transform.parent.
			transform.SetParent(ownerGameobject.transform);
			Init();

			InitSyncVars();
		}
        
		[Client]
		protected virtual void InitSyncVars () {
			if (!NetworkClient.active) {
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.BaseNetworkedUnit::InitSyncVars()' called on server");
				return;
			}
		}
		
		protected virtual void BaseUnitOnFlaggedAsLocalPlayerUnit () { }
        
        #region Damage handling


        /// <summary>
        /// Server is telling the remote client that the remove damageable died.
        /// </summary>
        [ClientRpc(channel = 4)]
		[Client]
		void RpcClientDied () {
			if (!NetworkClient.active) {
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.BaseNetworkedUnit::RpcClientDied()' called on server");
				return;
			}
			// Damageable is only set by Init. Until the owner is found on this client, the death
			// is dropped.
			if (!Damageable) {
				return;
			}
			Damageable.Kill(false);
		}

		/// <summary>
		/// Server is telling the remote client that the remove unit instantiated a ragdoll with a given force.
		/// </summary>
		[ClientRpc(channel = 4)]
		[Client]
		void RpcClientRagdollDied (Vector3 ragdollForce) {
			if (!NetworkClient.active) {
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.BaseNetworkedUnit::RpcClientRagdollDied(UnityEngine.Vector3)' called on server");
				return;
			}
			if (!Damageable) {
				return;
			}
			Damageable.Kill(false);
			// This relies on the client's unit having the ragdoll the server reported.
			BaseUnit.DeathController.Ragdoll.SetForce(ragdollForce);
			BaseUnit.DeathController.Ragdoll.Animate();
		}

		#endregion

		[ClientCallback]
		void FixedUpdate () {
			if (!NetworkClient.active) {
				return;
			}
			// InternalUpdate runs only on pure clients, after a successful parent lookup, and only
			// while the unit is alive.
			if (!_isInit || isServer || Damageable == null || !Damageable.IsAlive) {
				return;
			}
			InternalUpdate();
		}

		#region INetworkBehaviour

		/// <summary>
		/// These explicit members forward INetworkBehaviour to the matching NetworkBehaviour
		/// members.
		/// </summary>
		GameObject INetworkBehaviour.gameObject {
			get { return gameObject; }
		}

		NetworkConnection INetworkBehaviour.connectionToClient {
			get { return this.connectionToClient; }
		}

		NetworkConnection INetworkBehaviour.connectionToServer {
			get { return this.connectionToServer; }
		}

		bool INetworkBehaviour.isServer {
			get { return this.isServer; }
		}

		bool INetworkBehaviour.isClient {
			get { return this.isClient; }
		}
		#endregion
	}
}
