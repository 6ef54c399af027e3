/*
 * Runs the local player's side of a networked match. When the local player starts, it stores
 * itself in the shared static Me, registers a handler for the server's unit-spawned message and
 * tells listeners a controller exists. That message leads to a lookup of the unit by network id.
 * Once the unit is found, it is bound to this controller, its death is wired to a delayed switch
 * into spectating, and LocalUnitSpawned subscribers run. The server pushes rewards, acid effects,
 * arena unlocks and round-over results to this one client through targeted RPCs: a Call method
 * writes them, a static Invoke method reads them, and the static constructor registers each pair.
 */
using System.Collections;
using Networking;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using Assets.Scripts.Controls;
using Assets.Scripts.Messages;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Server;
using Assets.Scripts.Spectating;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using MideRel.Utils;
using RSG;

namespace Assets.Scripts.Player.Controller
{
    /// <summary>
    /// Unity keeps a PlayerNetworkMountableUnitControls on the same object, so the GetComponent
    /// call in Awake has a component to find.
    /// </summary>
    [RequireComponent(typeof(PlayerNetworkMountableUnitControls))]
    public class PlayerControllerClient : BasePlayerController
    {
        private const float DeathDelayBeforeSpectating = 1.5f;

        /// <summary>
        /// Listeners get the position as a Vector3, converted from the Vector2 that travels over
        /// the network.
        /// </summary>
        public delegate void ReceivedRewardDelegate(Reward receivedReward, Vector3 receivedPosition);

        /// <summary>
        /// Backing store for LocalUnitSpawned. It is static, so subscriptions outlive any single
        /// controller instance. FoundLocalUnitCallback invokes it after a unit is bound.
        /// </summary>
        private static System.Action _localUnitSpawned;

        /// <summary>
        /// Null means no forced movement. Otherwise it holds the direction packed into a short
        /// angle by SetForcedMovement.
        /// </summary>
        private short? _forcedMovementAngle;

        /// <summary>
        /// Set to true when the local player starts. Cleared when a spawn message is flagged as a
        /// reconnection.
        /// </summary>
        public bool IsFirstSpawnInRound;

        /// <summary>
        /// RPC hashes assigned in the static constructor. Each Call method writes its hash, and the
        /// registration maps that hash back to the matching Invoke method.
        /// </summary>
        private static int kTargetRpcTargetReconnecting;
        private static int kTargetRpcTargetCoverScreenWithAcid;
        private static int kTargetRpcTargetSendReceivedReward;
        private static int kTargetRpcTargetArenaUnlocked;
        private static int kTargetRpcTargetRoundOverGains;

        public static event System.Action LocalUnitSpawned
        {
            // A late subscriber runs at once if the local unit already exists. It is also added,
            // so it runs again on later spawns. Null handlers are ignored.
            add
            {
                if (value == null)
                    return;
                if (Me != null && Me.Unit != null)
                    value();
                _localUnitSpawned += value;
            }
            remove
            {
                // Removal is skipped when the handler is null or nothing is subscribed.
                if (value == null || _localUnitSpawned == null)
                    return;
                _localUnitSpawned -= value;
            }
        }

        /// <summary>
        /// Raised from OnStartLocalPlayer, where a throwing subscriber is caught and logged.
        /// </summary>
        public static event System.Action LocalPlayerControllerAssigned;

        /// <summary>
        /// Instance event, cleared in OnDestroy so subscribers are not held past this controller's
        /// life.
        /// </summary>
        public event PlayerControllerClient.ReceivedRewardDelegate ReceivedReward;
        public static event System.Action<RoundOverPlayerResult, int> ReceivedRoundOverResults;
        public static event System.Action<ArenaUnlockData> ReceivedRoundOverUnlocks;

        /// <summary>
        /// Time.time when the local player started. It is reset each time the application resumes
        /// from a pause.
        /// </summary>
        public float ClientStartSessionTime { get; private set; }

        public BasePlayerInputController BasePlayerInputController { get; private set; }

        public short? ForcedMovementAngle => this._forcedMovementAngle;

        /// <summary>
        /// The controller owned by this client. It stays null until OnStartLocalPlayer runs, and
        /// both promise helpers poll it.
        /// </summary>
        public static PlayerControllerClient Me { get; private set; }

        public UnitSelectionControllerClient UnitSelectionControllerClient { get; private set; }

        public PlayerNetworkMountableUnitControls NetworkMountableUnitControls { get; private set; }

        /// <summary>
        /// Resolves once Me exists and has a bound unit. It polls through WaitForCondition with a
        /// 60 second limit.
        /// </summary>
        public static IPromise WhenLocalUnitSpawned()
        {
            return PromiseUtils.WaitForCondition((System.Func<bool>)(() => Me != null && (UnityEngine.Object)Me.Unit != (UnityEngine.Object)null), 60f);
        }

        public static IPromise WhenLocalControllerAssigned(float timeout = 30f)
        {
            return PromiseUtils.WaitForCondition((System.Func<bool>)(() => Me != null), timeout);
        }

        /// <summary>
        /// Caches sibling components. FoundLocalUnitCallback relies on
        /// UnitSelectionControllerClient being present.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.UnitSelectionControllerClient = this.GetComponent<UnitSelectionControllerClient>();
            this.NetworkMountableUnitControls = this.GetComponent<PlayerNetworkMountableUnitControls>();
        }

        /// <summary>
        /// Only a resume (didPause false) restarts the session clock; pausing leaves it unchanged.
        /// </summary>
        private void OnApplicationPause(bool didPause)
        {
            if (didPause)
                return;
            this.ClientStartSessionTime = Time.time;
        }

        /// <summary>
        /// Me is assigned before the handler registration and the LocalPlayerControllerAssigned
        /// event, so code reached from either already sees this controller. The default
        /// disconnection type is set to ShouldReconnect, so a dropped connection counts as
        /// reconnectable unless ForceClientDisconnect is called with trulyDisconnected.
        /// </summary>
        public override void OnStartLocalPlayer()
        {
            Me = this;
            this.RegisterToNetworkMessages();
            this.ClientStartSessionTime = Time.time;
            this.IsFirstSpawnInRound = true;
            this.gameObject.name = "Local Player controller";
            WelrenexNetworkManager.Instance.SetDefaultForcedDisconnectionType(ForcedDisconnectionType.ShouldReconnect);
            try
            {
                // Wrapped so that a failing subscriber cannot stop the input controller from being
                // added or the server from being notified below.
                PlayerControllerClient.LocalPlayerControllerAssigned.SafeInvoke(true);
            }
            catch (System.Exception ex)
            {
                Debug.LogError((object)("Failed to call LocalPlayerControllerAssigned!\n" + ex.ToString()));
            }
            this.BasePlayerInputController = (BasePlayerInputController)this.gameObject.AddComponent<MobilePlayerInputController>();
            // Tells the server this local player has started, using an empty message on the listed
            // channel.
            this.connectionToServer.SendByChannel(57, (MessageBase)new EmptyMessage(), 4);
            // A host also runs the server, so network stats are sampled only on a pure client.
            if (!WelrenexNetworkManager.IsServer)
                ClientNetworkStatsCalculator.StartSampling();
        }

        /// <summary>
        /// Does nothing without a live connection. With trulyDisconnected, the default type is
        /// switched to NormalDisconnection before dropping, so this disconnect is not treated as
        /// reconnectable.
        /// </summary>
        public void ForceClientDisconnect(bool trulyDisconnected = false)
        {
            if (this.connectionToServer == null || !this.connectionToServer.isConnected)
                return;
            if (trulyDisconnected)
                WelrenexNetworkManager.Instance.SetDefaultForcedDisconnectionType(ForcedDisconnectionType.NormalDisconnection);
            this.connectionToServer.Disconnect();
        }

        private void RegisterToNetworkMessages()
        {
            this.connectionToServer.RegisterHandler(49, new NetworkMessageDelegate(this.PlayerObjectSpawnedMessageReceived));
        }

        private void PauseEditorHandler(NetworkMessage netMsg)
        {
        }

        /// <summary>
        /// On anything but an active client it only logs a warning; the same guard appears in
        /// SetForcedMovement.
        /// </summary>
        [Client]
        private void PlayerObjectSpawnedMessageReceived(NetworkMessage netMsg)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning((object)"[Client] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerClient::PlayerObjectSpawnedMessageReceived(UnityEngine.Networking.NetworkMessage)' called on server");
            }
            else
            {
                UnitSpawnedMessage unitSpawnedMessage = netMsg.ReadMessage<UnitSpawnedMessage>();
                // A reconnection spawn is not the first spawn of the round, so the flag is cleared
                // before the unit is looked up.
                if (unitSpawnedMessage.isReconnection)
                    this.IsFirstSpawnInRound = false;
                // The unit is looked up by its net id, and FindLocalClientObject reports the
                // result later through FoundLocalUnitCallback instead of returning it.
                NetworkUtil.FindLocalClientObject(new NetworkInstanceId(unitSpawnedMessage.id), new System.Action<GameObject>(this.FoundLocalUnitCallback), 3, 0.5f);
            }
        }

        private void FoundLocalUnitCallback(GameObject unitGameObject)
        {
            // A failed lookup is only logged as an error when no unit is bound yet; an already
            // bound unit is kept.
            if ((UnityEngine.Object)unitGameObject == (UnityEngine.Object)null)
            {
                if ((UnityEngine.Object)this.Unit == (UnityEngine.Object)null)
                    Debug.LogError((object)"Failed to find local unit!");
            }
            else
            {
                SpectatingManager.TryStop();
                this.UnitSelectionControllerClient.IsShowingUnitSelection = false;
                BaseUnit component = unitGameObject.GetComponent<BaseUnit>();
                // AssociateUnit must run first, because every later line reads this.Unit.
                this.AssociateUnit(component, false);
                this.Unit.SetControlScheme();
                this.Unit.gameObject.name = "Local player proxy";
                this.Unit.FlagAsPlayerOwnedUnit();
                this.Unit.Damageable.Died += new System.Action<Damageable>(this.OnOwnedUnitDied);
                // Fired only after the unit is bound, so subscribers and WhenLocalUnitSpawned see
                // Me.Unit as non-null.
                PlayerControllerClient._localUnitSpawned.SafeInvoke(true);
                UnitVisualsManager.instance.SetAllUnitRelativeXRayColor();
                GameUIManager.instance.HideRespawn();
            }
        }

        private void OnOwnedUnitDied(Damageable damageable)
        {
            // Unity's object truth test is false once this controller is destroyed, so no
            // coroutine is started on a dead component.
            if (!(bool)this)
                return;
            this.StartCoroutine(this.TryBeginSpectating(SpectatingType.Monster));
        }

        /// <summary>
        /// Monster spectating waits 1.5 seconds first. Spectating is then skipped if the game state
        /// is not running or the bound unit is alive. For example, if a new unit spawns and is
        /// bound within those 1.5 seconds, spectating never starts.
        /// </summary>
        private IEnumerator TryBeginSpectating(SpectatingType spectatingType)
        {
            if (spectatingType == SpectatingType.Monster)
                yield return new WaitForSeconds(1.5f);
            if (!CobraStateMachine.Instance.GameState.IsRunningState() || (UnityEngine.Object)this.Unit != (UnityEngine.Object)null && this.Unit.Damageable.IsAlive)
                yield break;
            SpectatingManager.Start(spectatingType);
        }

        [Client]
        public void SetForcedMovement(Vector2? forcedMovementDirection)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning((object)"[Client] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerClient::SetForcedMovement(System.Nullable`1<UnityEngine.Vector2>)' called on server");
            }
            else
            {
                Vector2? nullable = forcedMovementDirection;
                // A null direction clears the forced angle. A direction is turned into a Vector3
                // and packed with AsShortAngle.
                this._forcedMovementAngle = !nullable.HasValue ? new short?() : new short?(nullable.GetValueOrDefault().AsVector3().AsShortAngle());
            }
        }

        [TargetRpc(channel = 0)]
        public void TargetReconnecting(NetworkConnection connection)
        {
            Debug.Log((object)"Detected reconnection, removing connection handlers");
            // Each value of GameNetworkMessageType is cast to short and unregistered from the
            // server connection.
            foreach (object obj in System.Enum.GetValues(typeof(GameNetworkMessageType)))
                this.connectionToServer.UnregisterHandler((short)obj);
        }

        [TargetRpc(channel = 0)]
        public void TargetCoverScreenWithAcid(NetworkConnection connection, float duration)
        {
            MonoSingleton<AcidCover>.instance.Activate(duration);
        }

        [TargetRpc(channel = 1)]
        public void TargetSendReceivedReward(NetworkConnection connection, Reward receivedReward, Vector2 receivedPosition)
        {
            PlayerControllerClient.ReceivedRewardDelegate receivedReward1 = this.ReceivedReward;
            if (receivedReward1 != null)
                receivedReward1(receivedReward, receivedPosition.AsVector3());
            // The coin count is HardCurrency cast to int. The call reads this.Unit's model and
            // type, so it needs a bound unit.
            MonoSingleton<CoinEmitter>.instance.EmitCoins((int)receivedReward.HardCurrency, receivedPosition.AsVector3(), this.Unit.VisualController.Model, this.Unit.Type.IsMonsterUnitType(), 0.01f);
        }

        [TargetRpc(channel = 0)]
        public void TargetArenaUnlocked(NetworkConnection playerConnection, string rawJsonData)
        {
            // Null or empty JSON, or JSON that deserializes to null, returns with no side effects.
            if (string.IsNullOrEmpty(rawJsonData))
                return;
            ArenaUnlockData data = JsonUtil.Deserialize<ArenaUnlockData>(rawJsonData);
            if (data == null)
                return;
            PlayerControllerClient.ReceivedRoundOverUnlocks.SafeInvoke<ArenaUnlockData>(data, true);
            // Goes through the static Me, not this instance, to refresh the owning proxy's player
            // data.
            PlayerControllerClient.Me.OwningProxy.UpdatePlayerData();
            PlayerMetaStateClientManager.UpdateUnlockedUnits(data.Roles);
            // Arena unlocks are applied only when a client meta-state instance exists. The
            // unlocked units above are updated in either case.
            if (PlayerMetaStateClientManager.ClientInstance == null)
                return;
            PlayerMetaStateClientManager.ClientInstance.UpdateArenaUnlocks(data);
        }

        [TargetRpc(channel = 4)]
        public void TargetRoundOverGains(NetworkConnection playerConnection, RoundOverPlayerResult roundOverPlayerResult, int mutationPoints)
        {
            // The chest amount is updated before listeners get the results, so their handlers see
            // the new state.
            PlayerMetaStateClientManager.UpdateArmyChestAmount(roundOverPlayerResult);
            PlayerControllerClient.ReceivedRoundOverResults.SafeInvoke<RoundOverPlayerResult, int>(roundOverPlayerResult, mutationPoints, true);
        }

        private void OnDestroy()
        {
            // Clears Me only when it still points here, so a newer local controller's registration
            // survives this one's destruction.
            if (PlayerControllerClient.Me == this)
                PlayerControllerClient.Me = (PlayerControllerClient)null;
            this.ReceivedReward = (PlayerControllerClient.ReceivedRewardDelegate)null;
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Each Invoke method runs on the receiving client. It reads arguments in exactly the order
        /// the matching Call method wrote them and passes ClientScene.readyConnection as the
        /// connection.
        /// </summary>
        protected static void InvokeRpcTargetReconnecting(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
                Debug.LogError((object)"TargetRPC TargetReconnecting called on server.");
            else
                ((PlayerControllerClient)obj).TargetReconnecting(ClientScene.readyConnection);
        }

        protected static void InvokeRpcTargetCoverScreenWithAcid(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
                Debug.LogError((object)"TargetRPC TargetCoverScreenWithAcid called on server.");
            else
                ((PlayerControllerClient)obj).TargetCoverScreenWithAcid(ClientScene.readyConnection, reader.ReadSingle());
        }

        protected static void InvokeRpcTargetSendReceivedReward(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
                Debug.LogError((object)"TargetRPC TargetSendReceivedReward called on server.");
            else
                ((PlayerControllerClient)obj).TargetSendReceivedReward(ClientScene.readyConnection, Unity.GeneratedNetworkCode._ReadReward_None(reader), reader.ReadVector2());
        }

        protected static void InvokeRpcTargetArenaUnlocked(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
                Debug.LogError((object)"TargetRPC TargetArenaUnlocked called on server.");
            else
                ((PlayerControllerClient)obj).TargetArenaUnlocked(ClientScene.readyConnection, reader.ReadString());
        }

        protected static void InvokeRpcTargetRoundOverGains(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError((object)"TargetRPC TargetRoundOverGains called on server.");
            }
            else
            {
                PlayerControllerClient playerControllerClient = (PlayerControllerClient)obj;
                NetworkConnection readyConnection = ClientScene.readyConnection;
                RoundOverPlayerResult roundOverPlayerResult = Unity.GeneratedNetworkCode._ReadRoundOverPlayerResult_None(reader);
                // The sender writes the int as a packed uint, and the cast back restores it. For
                // example, -1 is sent as 4294967295 and read back as -1.
                int num = (int)reader.ReadPackedUInt32();
                playerControllerClient.TargetRoundOverGains(readyConnection, roundOverPlayerResult, num);
            }
        }

        /// <summary>
        /// Each Call method works only where a server is active. It writes two short header values,
        /// the RPC hash and this object's net id, then the arguments, and sends them to one
        /// connection on the given channel.
        /// </summary>
        public void CallTargetReconnecting(NetworkConnection connection)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object)"TargetRPC Function TargetReconnecting called on client.");
            }
            else
            {
                NetworkWriter writer = new NetworkWriter();
                writer.Write((short)0);
                writer.Write((short)2);
                writer.WritePackedUInt32((uint)PlayerControllerClient.kTargetRpcTargetReconnecting);
                writer.Write(this.GetComponent<NetworkIdentity>().netId);
                this.SendTargetRPCInternal(connection, writer, 0, "TargetReconnecting");
            }
        }

        public void CallTargetCoverScreenWithAcid(NetworkConnection connection, float duration)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object)"TargetRPC Function TargetCoverScreenWithAcid called on client.");
            }
            else
            {
                NetworkWriter writer = new NetworkWriter();
                writer.Write((short)0);
                writer.Write((short)2);
                writer.WritePackedUInt32((uint)PlayerControllerClient.kTargetRpcTargetCoverScreenWithAcid);
                writer.Write(this.GetComponent<NetworkIdentity>().netId);
                // The duration is written after the net id, matching the single ReadSingle in
                // InvokeRpcTargetCoverScreenWithAcid.
                writer.Write(duration);
                this.SendTargetRPCInternal(connection, writer, 0, "TargetCoverScreenWithAcid");
            }
        }

        public void CallTargetSendReceivedReward(
          NetworkConnection connection,
          Reward receivedReward,
          Vector2 receivedPosition)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object)"TargetRPC Function TargetSendReceivedReward called on client.");
            }
            else
            {
                NetworkWriter writer = new NetworkWriter();
                writer.Write((short)0);
                writer.Write((short)2);
                writer.WritePackedUInt32((uint)PlayerControllerClient.kTargetRpcTargetSendReceivedReward);
                writer.Write(this.GetComponent<NetworkIdentity>().netId);
                Unity.GeneratedNetworkCode._WriteReward_None(writer, receivedReward);
                // The reward comes before the position, the same order
                // InvokeRpcTargetSendReceivedReward reads them.
                writer.Write(receivedPosition);
                this.SendTargetRPCInternal(connection, writer, 1, "TargetSendReceivedReward");
            }
        }

        public void CallTargetArenaUnlocked(NetworkConnection playerConnection, string rawJsonData)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object)"TargetRPC Function TargetArenaUnlocked called on client.");
            }
            else
            {
                NetworkWriter writer = new NetworkWriter();
                writer.Write((short)0);
                writer.Write((short)2);
                writer.WritePackedUInt32((uint)PlayerControllerClient.kTargetRpcTargetArenaUnlocked);
                writer.Write(this.GetComponent<NetworkIdentity>().netId);
                // Written as a raw string; empty or malformed JSON is rejected only on the
                // receiving side.
                writer.Write(rawJsonData);
                this.SendTargetRPCInternal(playerConnection, writer, 0, "TargetArenaUnlocked");
            }
        }

        public void CallTargetRoundOverGains(NetworkConnection playerConnection, RoundOverPlayerResult roundOverPlayerResult, int mutationPoints)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError((object)"TargetRPC Function TargetRoundOverGains called on client.");
            }
            else
            {
                NetworkWriter writer = new NetworkWriter();
                writer.Write((short)0);
                writer.Write((short)2);
                writer.WritePackedUInt32((uint)PlayerControllerClient.kTargetRpcTargetRoundOverGains);
                writer.Write(this.GetComponent<NetworkIdentity>().netId);
                Unity.GeneratedNetworkCode._WriteRoundOverPlayerResult_None(writer, roundOverPlayerResult);
                // Cast to uint for packed writing; InvokeRpcTargetRoundOverGains casts it back to
                // int.
                writer.WritePackedUInt32((uint)mutationPoints);
                this.SendTargetRPCInternal(playerConnection, writer, 4, "TargetRoundOverGains");
            }
        }

        /// <summary>
        /// Binds each hash to its Invoke method, so an incoming targeted RPC carrying that hash is
        /// dispatched to the matching handler. Also registers this behaviour with NetworkCRC.
        /// </summary>
        static PlayerControllerClient()
        {
            PlayerControllerClient.kTargetRpcTargetReconnecting = -441637164;
            NetworkBehaviour.RegisterRpcDelegate(typeof(Assets.Scripts.Player.Controller.PlayerControllerClient), PlayerControllerClient.kTargetRpcTargetReconnecting, new NetworkBehaviour.CmdDelegate(Assets.Scripts.Player.Controller.PlayerControllerClient.InvokeRpcTargetReconnecting));
            PlayerControllerClient.kTargetRpcTargetCoverScreenWithAcid = -1350878979;
            NetworkBehaviour.RegisterRpcDelegate(typeof(Assets.Scripts.Player.Controller.PlayerControllerClient), PlayerControllerClient.kTargetRpcTargetCoverScreenWithAcid, new NetworkBehaviour.CmdDelegate(Assets.Scripts.Player.Controller.PlayerControllerClient.InvokeRpcTargetCoverScreenWithAcid));
            PlayerControllerClient.kTargetRpcTargetSendReceivedReward = 482091265;
            NetworkBehaviour.RegisterRpcDelegate(typeof(Assets.Scripts.Player.Controller.PlayerControllerClient), PlayerControllerClient.kTargetRpcTargetSendReceivedReward, new NetworkBehaviour.CmdDelegate(Assets.Scripts.Player.Controller.PlayerControllerClient.InvokeRpcTargetSendReceivedReward));
            PlayerControllerClient.kTargetRpcTargetArenaUnlocked = -780332415;
            NetworkBehaviour.RegisterRpcDelegate(typeof(Assets.Scripts.Player.Controller.PlayerControllerClient), PlayerControllerClient.kTargetRpcTargetArenaUnlocked, new NetworkBehaviour.CmdDelegate(Assets.Scripts.Player.Controller.PlayerControllerClient.InvokeRpcTargetArenaUnlocked));
            PlayerControllerClient.kTargetRpcTargetRoundOverGains = 1090511323;
            NetworkBehaviour.RegisterRpcDelegate(typeof(Assets.Scripts.Player.Controller.PlayerControllerClient), PlayerControllerClient.kTargetRpcTargetRoundOverGains, new NetworkBehaviour.CmdDelegate(Assets.Scripts.Player.Controller.PlayerControllerClient.InvokeRpcTargetRoundOverGains));
            NetworkCRC.RegisterBehaviour(nameof(PlayerControllerClient), 0);
        }

        /// <summary>
        /// Adds no state of its own to serialization; the result is the base class's dirty flag.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag = false;
            return flag | base.OnSerialize(writer, forceAll);
        }

        /// <summary>
        /// Passes straight to the base class, matching OnSerialize, which writes nothing extra.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }
}
