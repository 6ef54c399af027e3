/*
 * Mirrors a unit controlled elsewhere onto clients and turns server-side events into RPCs. On the
 * server, Init hooks each ability registration so activations become RPC calls. Connections that
 * begin observing subscribe the unit-state event, so state adds and removes are sent too. Each
 * CallRpc method packs its arguments, and the matching static Invoke method unpacks them in the
 * same order before calling the Rpc method. On a pure client, Update snaps the transform to the
 * latest state from NetworkedPlayerStateManager, drives held abilities from the start/stop set,
 * and reports movement and rotation to the unit.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Interfaces;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Units.State;
using Assets.Scripts.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Network.Remote
{
    [Beebyte.Obfuscator.NoNeedToSkipAttribute]
    public class RemoteNetworkedUnit : BaseNetworkedUnit
    {
        /// <summary>
        /// Set only through MarkStateChange, which stores whatever value the caller passes.
        /// </summary>
        public bool DidStateChange { get; private set; } = false;

        /// <summary>
        /// here we track the activation state of each ability since we want follow values
        /// bool value is whether or not the ability is active
        /// </summary>
        private readonly Dictionary<byte, bool> _abilityActiveTracker = new Dictionary<byte, bool>();

        /// <summary>
        /// here we track which ability of this unit is toggled on or off
        /// </summary>
        private readonly HashSet<byte> _activatedStartStopAbilities = new HashSet<byte>();

        /// <summary>
        /// Holds the transform position at the end of the last HandleRemoteUnitCallbacks. It starts
        /// at Vector3.zero, so the first reported delta is the unit's whole position.
        /// </summary>
        private Vector3 _previousPosition;
        /// <summary>
        /// Set only by SnapToSnapshot, and handed to RemoteUnitRotatedOnClient every frame.
        /// </summary>
        private float _targetAngle; // the angle in degrees towards which we rotate our unit

        /// <summary>
        /// Hash keys for the five RPCs, assigned in the static constructor. Each CallRpc method
        /// writes the same field that was registered with its Invoke delegate, so sender and
        /// receiver always share the key.
        /// </summary>
        private static int kRpcRpcAbilityActivated;
        private static int kRpcRpcImportantAbilityActivated;
        private static int kRpcRpcActivateSpawnEffect;
        private static int kRpcRpcStartStopAbilityActivated;
        private static int kRpcRpcUnitStateChanged;

        /// <summary>
        /// CallRpcAbilityActivated sends this on channel 1 for RegularSync abilities, and the
        /// client replays the activation through ForceActivateAbility.
        /// </summary>
        [ClientRpc(channel = 1)]
        private void RpcAbilityActivated(byte abilityIndex)
        {
            ForceActivateAbility(abilityIndex);
        }

        /// <summary>
        /// Behaves like RpcAbilityActivated but travels on channel 4 and is used for ImportantSync
        /// abilities.
        /// </summary>
        [ClientRpc(channel = 4)]
        private void RpcImportantAbilityActivated(byte abilityIndex)
        {
            ForceActivateAbility(abilityIndex);
        }

        [ClientRpc(channel = 0)]
        public void RpcActivateSpawnEffect(bool shouldDelaySpawn)
        {
            // On an inactive object the spawn effect is skipped entirely, not queued.
            if (!gameObject.activeInHierarchy) return;
            ActivateSpawnEffect(shouldDelaySpawn);
        }

        [ClientRpc(channel = 4)]
        private void RpcStartStopAbilityActivated(byte abilityIndex, bool didStart)
        {
            // HandleUnitAbilities reads this set every frame. Adding an index already present, or
            // removing one that is absent, leaves the set unchanged, so repeated start or stop
            // messages have no extra effect.
            if (didStart)
            {
                _activatedStartStopAbilities.Add(abilityIndex);
            }
            else
            {
                _activatedStartStopAbilities.Remove(abilityIndex);
            }
        }

        [Client]
        private void ForceActivateAbility(byte abilityIndex)
        {
            // In [Client] methods the NetworkClient.active check logs a warning and returns
            // instead of throwing.
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.Remote.RemoteNetworkedUnit::ForceActivateAbility(System.Byte)' called on server");
                return;
            }

            // On a host, the server already ran the ability when it raised Activated, so replaying
            // it here would activate it a second time.
            if (isServer)
                return;

            if (BaseUnit == null)
            {
                Debug.LogErrorFormat("ForceActivateAbility ({0}) called with null BaseUnit!", name);
                return;
            }
            // Activations that arrive before the abilities are synced are dropped, not queued.
            if (!BaseUnit.Abilities.AreAbilitiesSynced())
                return;
            BaseUnit.Abilities.GetAbilityByIndex(abilityIndex).ForceActivate(true);
        }

        [Client] // we use this to prevent code from being run by the server
        private void ActivateSpawnEffect(bool shouldDelaySpawn)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.Remote.RemoteNetworkedUnit::ActivateSpawnEffect(System.Boolean)' called on server");
                return;
            }

            // The delay is scaled by a random factor within plus or minus the configured
            // percentage. For example, a delay of 0.5 with a percentage of 0.2 gives a value
            // between 0.4 and 0.6. With no delay requested it is exactly 0.
            float delayBeforeActivatingSpawnEffect = !shouldDelaySpawn ? 0 :
                    MonoSingleton<GlobalConfigManager>.instance.ArmyUnitSpawnDelay *
                    UnityEngine.Random.Range(1f - MonoSingleton<GlobalConfigManager>.instance.ArmyUnitSpawnDelayRandomPercentage,
                                1f + MonoSingleton<GlobalConfigManager>.instance.ArmyUnitSpawnDelayRandomPercentage);

            BaseUnit.VisualController.TryAnimateSpawn(delayBeforeActivatingSpawnEffect);
        }

        protected override void InitSyncVars()
        {
            // Calling base.InitSyncVars first means OnSynced reads the freshly set values.
            base.InitSyncVars();
            // locally update the bar to set the max health correctly
            BaseUnit.OnSynced();
        }

        // Update is called once per frame
        private void Update()
        {
            // Returns when the unit is missing, on a server or host, outside the Running state, or
            // when no client is active. None of the three steps below run in those cases.
            if (!BaseUnit || WelrenexNetworkManager.IsServer || CobraStateMachine.Instance.GameState != GameStateType.Running || !NetworkClient.active)
                return;

            // Order matters: the snap sets the position and _targetAngle before
            // HandleRemoteUnitCallbacks measures the delta against the previous frame.
            InterpolateRemotePlayer();
            HandleUnitAbilities();
            HandleRemoteUnitCallbacks();
        }

        private void HandleUnitAbilities()
        {
            if (!BaseUnit.Abilities.AreAbilitiesSynced())
                return;

            // Every registered ability is pushed each frame. Those in the start/stop set are tried
            // again and all others are released, so a stop RPC releases its ability on the next
            // frame.
            for (byte abilityIndex = 0; abilityIndex < BaseUnit.Abilities.RegisteredAbilitiesCount; abilityIndex++)
            {
                bool abilityActive = _activatedStartStopAbilities.Contains(abilityIndex);
                if (abilityActive)
                {
                    BaseUnit.Abilities.GetAbilityByIndex(abilityIndex).TryActivate(true);
                }
                else
                {
                    // we ensure that the ability is unchecked when it is not used, basically, it will let go of the button
                    BaseUnit.Abilities.GetAbilityByIndex(abilityIndex).NoActivation(true);
                }
            }
        }

        [Client]
        protected override void InternalUpdate()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.Remote.RemoteNetworkedUnit::InternalUpdate()' called on server");
                return;
            }

            // Ticks temporary stat modifiers first, then abilities, locally on pure clients only.
            if (!BaseUnit || WelrenexNetworkManager.IsServer || CobraStateMachine.Instance.GameState != GameStateType.Running)
                return;
            BaseUnit.TemporalStatModifiers.Tick();
            BaseUnit.Abilities.Tick(null, isFirstExecution: true);
        }

        /// <summary>
        /// receives the unit state for the remote snapshot
        /// to ensure we only call certain logic once, we set the visibility of the remote net unit here if it was deactivated
        /// </summary>
        /// <param name="snapshot"></param>
        public void HandleReceivedUnitState(RemotePlayerStateSnapshot snapshot)
        {
            // Acts only on the first snapshot after the unit was hidden: the unit becomes visible
            // and jumps straight to the received pose. While the unit stays visible,
            // InterpolateRemotePlayer applies later states in Update.
            if (BaseUnit == null)
                return;

            if (BaseUnit.IsVisible)
                return;

            BaseUnit.SetVisibility(true);
            SnapToSnapshot(snapshot);
        }

        private void SnapToSnapshot(RemotePlayerStateSnapshot snapshot)
        {
            // Only the yaw is replaced; the x and z Euler angles keep their current values.
            // _targetAngle takes the same short value, so the rotation reported to the unit is in
            // whole degrees.
            BaseUnit.transform.position = snapshot.Position.AsVector3();
            var eulerAngles = BaseUnit.transform.eulerAngles;
            eulerAngles.y = snapshot.YRotation;
            BaseUnit.transform.eulerAngles = eulerAngles;

            _targetAngle = snapshot.YRotation;
        }

        [Client]
        private void InterpolateRemotePlayer()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.Remote.RemoteNetworkedUnit::InterpolateRemotePlayer()' called on server");
                return;
            }

            // Looks up the state by netId.Value. With no state yet, the transform stays where it
            // is; otherwise it is set directly to that state, with no smoothing here.
            var curState = NetworkedPlayerStateManager.Instance.GetCurrentUnitRemotePlayerState(netId.Value);
            if (curState == null)
                return;
            SnapToSnapshot(curState);
        }

        [Client]
        private void HandleRemoteUnitCallbacks()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Network.Remote.RemoteNetworkedUnit::HandleRemoteUnitCallbacks()' called on server");
                return;
            }

            if (BaseUnit == null || WelrenexNetworkManager.IsServer)
                return;

            // Reports the movement since the last frame. For example, a previous position of
            // (1,0,2) and a current one of (1.5,0,2) give (0.5,0,0). _previousPosition is updated
            // afterwards, so the next delta starts from here.
            BaseUnit.RemoteUnitMovedOnClient(BaseUnit.transform.position - _previousPosition);
            BaseUnit.RemoteUnitRotatedOnClient(_targetAngle);

            _previousPosition = BaseUnit.transform.position;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The unsubscribe runs before the client checks below, so the handler is removed on
            // server and client alike.
            if (!BaseUnit)
                return;
            if (BaseUnit.StatesHandler != null)
            {
                BaseUnit.StatesHandler.UnitStateChanged -= OnUnitStateChanged;
            }

            // The cleanup below runs only on a connected pure client, for a unit not owned
            // locally. A host, a server or the owner keeps its states and visibility.
            if (WelrenexNetworkManager.Instance == null ||
                !WelrenexNetworkManager.Instance.IsConnected ||
                !WelrenexNetworkManager.IsClient ||
                WelrenexNetworkManager.IsServer ||
                BaseUnit.IsMine)
                return;

            if (BaseUnit.StatesHandler != null)
            {
                BaseUnit.StatesHandler.RemoveAllStates();
            }
            BaseUnit.SetVisibility(false);
        }

        public void MarkStateChange(bool didChange)
        {
            DidStateChange = didChange;
        }

        protected override void OnConnectionBeganObservingInternal(NetworkConnection networkConnection)
        {
            base.OnConnectionBeganObservingInternal(networkConnection);

            // Removing before adding keeps exactly one subscription however many connections begin
            // observing. With three observers, each state change still sends one RPC, not three.
            BaseUnit.StatesHandler.UnitStateChanged -= OnUnitStateChanged;
            BaseUnit.StatesHandler.UnitStateChanged += OnUnitStateChanged;
        }

        private void OnUnitStateChanged(bool didAdd, UnitState unitState)
        {
            // Forwards every add and remove to clients. CallRpcUnitStateChanged sends only where
            // NetworkServer.active and logs an error anywhere else.
            CallRpcUnitStateChanged(didAdd, unitState);
        }

        [ClientRpc(channel = 0)]
        private void RpcUnitStateChanged(bool didAdd, UnitState unitState)
        {
            // A host's StatesHandler already holds the change that raised the event, so applying
            // it again would duplicate the state.
            if (isServer)
            {
                return;
            }
            if (didAdd)
            {
                // Type, ability and unit id are passed separately, so the client rebuilds the
                // state through its own handler.
                BaseUnit.StatesHandler.AddUnitState(unitState.Type, unitState.AffectingAbility,
                    unitState.AffectingUnitId);
            }
            else
            {
                BaseUnit.StatesHandler.RemoveUnitState(unitState.Type, unitState.AffectingAbility,
                    unitState.AffectingUnitId);
            }
        }

        public void WriteStateToNetworkWriter(NetworkWriter networkWriter)
        {
            // YRotation is truncated toward zero to whole degrees, so 123.7 becomes 123.
            // eulerAngles.y lies in [0, 360), well within the range of a short.
            var remotePlayerStateSnapshot = new RemotePlayerStateSnapshot
            {
                Position = BaseUnit.transform.position.ToVector2(),
                YRotation = (short) BaseUnit.transform.eulerAngles.y,
                NetId = netId
            };
            // Writes the net id, x, y, then rotation; RemotePlayerStateSnapshot.Read must consume
            // them in that same order.
            remotePlayerStateSnapshot.Write(networkWriter);
        }

        #region callbacks

        [Server]
        private void OnAbilityRegistered(BaseAbility ability, int index)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Network.Remote.RemoteNetworkedUnit::OnAbilityRegistered(Assets.Scripts.Abilities.BaseAbility,System.Int32)' called on client");
                return;
            }

            // Indices must stay within 0 to 255, because every ability RPC carries the index as a
            // byte.
            var byteIndex = (byte)index;
            // Dictionary.Add throws if the same index is registered twice. The entry starts as
            // inactive for the StartEndSync bookkeeping below.
            _abilityActiveTracker.Add(byteIndex, false);

            switch (ability.AbilitySyncType)
            {
                case AbilitySyncType.RegularSync:
                    // Each closure tests this, gameObject and transform with Unity's null check,
                    // so an event raised after the unit is destroyed, or while it is inactive,
                    // sends nothing.
                    ability.Activated += () =>
                    {
                        if (!this || !gameObject || !transform || !gameObject.activeInHierarchy)
                            return;

                        CallRpcAbilityActivated(byteIndex);
                    };
                    break;
                case AbilitySyncType.ImportantSync:
                    ability.Activated += () =>
                    {
                        if (!this || !gameObject || !transform || !gameObject.activeInHierarchy)
                            return;

                        CallRpcImportantAbilityActivated(byteIndex);
                    };
                    break;
                // Activated may fire repeatedly while the ability runs, and the tracker lets only
                // the first one send a start. Trace: Activated, Activated, Deactivated, Activated
                // sends true, false, true.
                case AbilitySyncType.StartEndSync:
                    ability.Activated += () =>
                    {
                        if (!this || !gameObject || !transform || !gameObject.activeInHierarchy)
                            return;
                        /// we ensure we only call this method once, upon enabling
                        if (_abilityActiveTracker[byteIndex]) // true if already updated
                            return;
                        _abilityActiveTracker[byteIndex] = true;
                        CallRpcStartStopAbilityActivated(byteIndex, true);
                    };
                    ability.Deactivated += () =>
                    {
                        if (!this || !gameObject || !transform || !gameObject.activeInHierarchy)
                            return;
                        // Deactivated always clears the flag and sends stop, so the client removes
                        // the index from its set.
                        _abilityActiveTracker[byteIndex] = false;
                        CallRpcStartStopAbilityActivated(byteIndex, false);
                    };
                    break;
                // NoSync abilities send nothing, and an unknown sync type throws.
                case AbilitySyncType.NoSync:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        protected override bool Init()
        {
            if (!base.Init())
                return false;
            // Ability hooks are installed only on the server. Clients succeed without them and
            // learn of activations through the RPCs.
            if (!BaseUnit.isServer)
                return true;
            BaseUnit.Abilities.AbilityRegisteredHandler(OnAbilityRegistered);

            return true;
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            return base.OnSerialize(writer, forceAll);
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }

        public void CallRpcAbilityActivated(byte abilityIndex)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcAbilityActivated called on client.");
                return;
            }
            // Writes the two header shorts, then the RPC hash and net id, then the arguments in
            // the order InvokeRpcRpcAbilityActivated reads them. The byte index is widened to a
            // packed uint.
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcAbilityActivated);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32(abilityIndex);
            // The channel passed here matches the ClientRpc attribute on RpcAbilityActivated; the
            // other CallRpc methods follow the same rule.
            SendRPCInternal(networkWriter, 1, "RpcAbilityActivated");
        }

        public void CallRpcImportantAbilityActivated(byte abilityIndex)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcImportantAbilityActivated called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcImportantAbilityActivated);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32(abilityIndex);
            SendRPCInternal(networkWriter, 4, "RpcImportantAbilityActivated");
        }

        public void CallRpcActivateSpawnEffect(bool shouldDelaySpawn)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcActivateSpawnEffect called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcActivateSpawnEffect);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(shouldDelaySpawn);
            SendRPCInternal(networkWriter, 0, "RpcActivateSpawnEffect");
        }

        public void CallRpcStartStopAbilityActivated(byte abilityIndex, bool didStart)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcStartStopAbilityActivated called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcStartStopAbilityActivated);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // Writes the index, then the flag, because InvokeRpcRpcStartStopAbilityActivated reads
            // them in that order.
            networkWriter.WritePackedUInt32(abilityIndex);
            networkWriter.Write(didStart);
            SendRPCInternal(networkWriter, 4, "RpcStartStopAbilityActivated");
        }

        public void CallRpcUnitStateChanged(bool didAdd, UnitState unitState)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("RPC Function RpcUnitStateChanged called on client.");
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kRpcRpcUnitStateChanged);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(didAdd);
            // A shared helper writes the UnitState fields, and InvokeRpcRpcUnitStateChanged reads
            // them back with its counterpart.
            Unity.GeneratedNetworkCode._WriteUnitState_None(networkWriter, unitState);
            SendRPCInternal(networkWriter, 0, "RpcUnitStateChanged");
        }

        static RemoteNetworkedUnit()
        {
            // Pairs each hash with its Invoke method so an incoming RPC for this type reaches the
            // right handler.
            kRpcRpcAbilityActivated = -1663737944;
            NetworkBehaviour.RegisterRpcDelegate(typeof(RemoteNetworkedUnit), kRpcRpcAbilityActivated, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcAbilityActivated));

            kRpcRpcImportantAbilityActivated = -1954144952;
            NetworkBehaviour.RegisterRpcDelegate(typeof(RemoteNetworkedUnit), kRpcRpcImportantAbilityActivated, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcImportantAbilityActivated));

            kRpcRpcActivateSpawnEffect = -1197176200;
            NetworkBehaviour.RegisterRpcDelegate(typeof(RemoteNetworkedUnit), kRpcRpcActivateSpawnEffect, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcActivateSpawnEffect));

            kRpcRpcStartStopAbilityActivated = -687722326;
            NetworkBehaviour.RegisterRpcDelegate(typeof(RemoteNetworkedUnit), kRpcRpcStartStopAbilityActivated, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcStartStopAbilityActivated));

            kRpcRpcUnitStateChanged = -1930353560;
            NetworkBehaviour.RegisterRpcDelegate(typeof(RemoteNetworkedUnit), kRpcRpcUnitStateChanged, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcUnitStateChanged));

            NetworkCRC.RegisterBehaviour("RemoteNetworkedUnit", 0);
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Runs on the receiving client. It casts the behaviour back to this type, reads the
        /// arguments in the order the CallRpc method wrote them, and calls the Rpc method.
        /// </summary>
        protected static void InvokeRpcRpcAbilityActivated(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcAbilityActivated called on server.");
                return;
            }
            ((RemoteNetworkedUnit)obj).RpcAbilityActivated((byte)reader.ReadPackedUInt32());
        }

        protected static void InvokeRpcRpcImportantAbilityActivated(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcImportantAbilityActivated called on server.");
                return;
            }
            ((RemoteNetworkedUnit)obj).RpcImportantAbilityActivated((byte)reader.ReadPackedUInt32());
        }

        protected static void InvokeRpcRpcActivateSpawnEffect(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcActivateSpawnEffect called on server.");
                return;
            }
            ((RemoteNetworkedUnit)obj).RpcActivateSpawnEffect(reader.ReadBoolean());
        }

        protected static void InvokeRpcRpcStartStopAbilityActivated(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcStartStopAbilityActivated called on server.");
                return;
            }
            ((RemoteNetworkedUnit)obj).RpcStartStopAbilityActivated((byte)reader.ReadPackedUInt32(), reader.ReadBoolean());
        }

        protected static void InvokeRpcRpcUnitStateChanged(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("RPC RpcUnitStateChanged called on server.");
                return;
            }
            ((RemoteNetworkedUnit)obj).RpcUnitStateChanged(reader.ReadBoolean(), Unity.GeneratedNetworkCode._ReadUnitState_None(reader));
        }
    }

    /// <summary>
    /// Carries a unit's ground position as two floats, its yaw as a short, and its net id for
    /// lookup.
    /// </summary>
    public class RemotePlayerStateSnapshot : ICobraNetworkSerializedObject
    {
        public Vector2 Position;
        public NetworkInstanceId NetId;
        public short YRotation;

        public void Write(NetworkWriter writer)
        {
            // Field order is net id, x, y, rotation, and Read follows the same sequence.
            writer.Write(NetId);
            writer.Write(Position.x);
            writer.Write(Position.y);
            writer.Write(YRotation);
        }

        public void Read(NetworkReader reader)
        {
            NetId = reader.ReadNetworkId();
            Position.x = reader.ReadSingle();
            Position.y = reader.ReadSingle();
            YRotation = reader.ReadInt16();
        }

        public static RemotePlayerStateSnapshot LerpUnclamped(RemotePlayerStateSnapshot from, RemotePlayerStateSnapshot to, float value)
        {
            // Returns null if either end is missing, so callers must handle a null result.
            if (from == null || to == null)
                return null;

            // NetId is not copied and stays at its default. Position extrapolates outside 0 to 1:
            // from (0,0) to (2,0) at 1.5 gives (3,0). Mathf.LerpAngle clamps the value and takes
            // the shortest arc, so 350 to 10 at 0.5 gives 360 before the cast to short.
            var lerpSnap = new RemotePlayerStateSnapshot();
            lerpSnap.Position = Vector2.LerpUnclamped(from.Position, to.Position, value);
            lerpSnap.YRotation =
                (short)Mathf.LerpAngle(from.YRotation, to.YRotation, value);

            return lerpSnap;
        }
    }
}
