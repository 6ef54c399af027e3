using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Network {
	/// <summary>
	/// Ties a gunner unit (HumveeGunner, GatlingTurretGunner) to the mountable unit it mans. The server sets the mountable
	/// unit's net id (PlayerNetworkMountableUnitControls), which is synced to the clients; every machine then attaches
	/// the gunner to the mountable unit it finds under that id, and detaches it when the gunner goes away.
	/// </summary>
	[NetworkSettings(channel = 0, sendInterval = 0.4f)]
	public class BaseNetworkedGunner : NetworkBehaviour {

		const int FIND_ATTEMPTS = 6;
		const float FIND_INTERVAL = 0.5f;

		[SyncVar(hook = "AttachedUnitIdSyncVarChanged")]
		uint _attachedUnitIdSyncVar;

		BaseNetworkedMountableUnit _mountableUnit;
		Coroutine _findMountableUnitCoroutine;

		/// <summary>
		/// Sets the mountable unit this gunner mans, occupying it.
		/// </summary>
		[Server]
		public void SetAttachedUnitId(uint mountableUnitNetId) {
			if (!NetworkServer.active) {
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Network.BaseNetworkedGunner::SetAttachedUnitId(System.UInt32)' called on client");
				return;
			}
			Network_attachedUnitIdSyncVar = mountableUnitNetId;
			AttachTo(NetworkServer.FindLocalObject(new NetworkInstanceId(mountableUnitNetId)));
		}

		public override void OnStartClient() {
			base.OnStartClient();
			if (isServer || _attachedUnitIdSyncVar == 0) {
				return;
			}
			StartFindingMountableUnit();
		}

		[Client]
		void AttachedUnitIdSyncVarChanged(uint newUnitId) {
			if (!NetworkClient.active) {
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.BaseNetworkedGunner::AttachedUnitIdSyncVarChanged(System.UInt32)' called on server");
				return;
			}
			// the host already attached in SetAttachedUnitId, and the setter stores the value there
			if (isServer) {
				return;
			}
			_attachedUnitIdSyncVar = newUnitId;
			if (newUnitId != 0) {
				StartFindingMountableUnit();
			}
		}

		void StartFindingMountableUnit() {
			if (_findMountableUnitCoroutine != null) {
				StopCoroutine(_findMountableUnitCoroutine);
			}
			_findMountableUnitCoroutine = StartCoroutine(FindMountableUnit(_attachedUnitIdSyncVar));
		}

		// The mountable unit may be spawned on this client a little after the gunner.
		IEnumerator FindMountableUnit(uint mountableUnitNetId) {
			for (int attempt = 0; attempt < FIND_ATTEMPTS; attempt++) {
				GameObject mountableUnitObject = ClientScene.FindLocalObject(new NetworkInstanceId(mountableUnitNetId));
				if (mountableUnitObject != null) {
					_findMountableUnitCoroutine = null;
					AttachTo(mountableUnitObject);
					yield break;
				}
				yield return new WaitForSeconds(FIND_INTERVAL);
			}
			_findMountableUnitCoroutine = null;
			Debug.LogErrorFormat("Gunner {0} could not find its mountable unit {1}", name, mountableUnitNetId);
		}

		void AttachTo(GameObject mountableUnitObject) {
			BaseNetworkedMountableUnit mountableUnit = mountableUnitObject == null ? null : mountableUnitObject.GetComponent<BaseNetworkedMountableUnit>();
			if (mountableUnit == null) {
				Debug.LogError("Gunner attached to an object that is not a mountable unit", gameObject);
				return;
			}

			_mountableUnit = mountableUnit;
			BaseGunnerUnit gunnerUnit = GetComponent<BaseGunnerUnit>();
			gunnerUnit.AttachToMountableUnit(mountableUnit);
			mountableUnit.SetAttachedGunner(gunnerUnit);
			if (isServer) {
				mountableUnit.SetIsFree(false);
			}
		}

		void OnDestroy() {
			if (_mountableUnit == null || _mountableUnit.AttachedGunner == null || _mountableUnit.AttachedGunner.gameObject != gameObject) {
				return;
			}
			_mountableUnit.SetAttachedGunner(null);
			if (NetworkServer.active) {
				_mountableUnit.SetIsFree(true);
			}
		}

		void UNetVersion() {
		}

		public uint Network_attachedUnitIdSyncVar {
			get { return _attachedUnitIdSyncVar; }
			[param: In]
			set {
				if (NetworkServer.localClientActive && !syncVarHookGuard) {
					syncVarHookGuard = true;
					AttachedUnitIdSyncVarChanged(value);
					syncVarHookGuard = false;
				}
				SetSyncVar(value, ref _attachedUnitIdSyncVar, 1u);
			}
		}

		public override int GetNetworkChannel() {
			return 0;
		}

		public override float GetNetworkSendInterval() {
			return 0.4f;
		}

		public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
			if (forceAll) {
				writer.WritePackedUInt32(_attachedUnitIdSyncVar);
				return true;
			}

			bool wroteSyncVar = false;
			if ((syncVarDirtyBits & 1u) != 0u) {
				writer.WritePackedUInt32(syncVarDirtyBits);
				wroteSyncVar = true;
				writer.WritePackedUInt32(_attachedUnitIdSyncVar);
			}

			if (!wroteSyncVar) {
				writer.WritePackedUInt32(syncVarDirtyBits);
			}

			return wroteSyncVar;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState) {
			if (initialState) {
				_attachedUnitIdSyncVar = reader.ReadPackedUInt32();
				return;
			}

			int num = (int)reader.ReadPackedUInt32();
			if ((num & 1) != 0) {
				AttachedUnitIdSyncVarChanged(reader.ReadPackedUInt32());
			}
		}
	}
}
