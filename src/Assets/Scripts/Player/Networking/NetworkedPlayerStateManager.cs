/*
 * Streams the state of remote units from the server to each client, and the client replays it a
 * few frames in the past. On the server, FixedUpdate advances a frame counter. Update sends up to
 * _updatesPerSecond times a second, one message per ready, logged-in human player, listing the
 * changed, alive units that player observes, and then clears every unit's change flag. On the
 * client, each received message becomes a RemoteStateSnapshot, is handed to the matching units
 * that exist locally, and is queued. Update then advances a local frame clock and steers it toward
 * the server's frame, either through a smoothed time debt or a hard snap. It picks the two stored
 * snapshots around the render frame and computes the lerp factor that
 * GetCurrentUnitRemotePlayerState uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units.Network.Remote;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkedPlayerStateManager : CobraNetworkBehaviour {
    public delegate void DataSentDelegate(int frame);

    /// <summary>
    /// Raised after each send round with the server frame that was written into the messages.
    /// </summary>
    public event DataSentDelegate DataSent;

    [Range(10.0f, 30.0f)]
    [Tooltip("The amount of updates we strive to send to clients from the server on remote players")]
    [SerializeField]
    private int _updatesPerSecond = 20;

    /// <summary>
    /// Each frame pays off at most this fraction of Time.deltaTime from the time debt; 0.01 at a
    /// 0.016 s frame moves the clock by 0.00016 s.
    /// </summary>
    [Tooltip("How much of a frame time will we allow to smooth any time debt we have from the server")]
    [SerializeField]
    [Range(0.0f, 0.5f)]
    private float _timeSmoothingPercentPerFrame = 0.01f;

    /// <summary>
    /// Counted in fixed steps: with the default 10 and a fixedDeltaTime of 0.02 s, a debt of 0.2 s
    /// or more causes a snap.
    /// </summary>
    [Tooltip("The amount of frames we're off by to hard snap to the server's time")]
    [SerializeField]
    [Range(1.0f, 20.0f)]
    private int _frameSnapTreshold = 10;

    /// <summary>
    /// Rendering lags the local frame by this many fixed frames, and FindBoundingFrames prunes
    /// snapshots more than twice this far behind.
    /// </summary>
    [Tooltip("How many frames in the past should we display remote units")]
    [Range(2.0f, 15.0f)]
    [SerializeField]
    private int _interpolationFrameAmount = 5;

    /// <summary>
    /// Kept in ascending frame order by SnapshotInsertSort and trimmed by FindBoundingFrames.
    /// </summary>
    private readonly List<RemoteStateSnapshot> _snapshots = new List<RemoteStateSnapshot>();
    /// <summary>
    /// Filled by the network handler and drained in UpdateClient, so clock correction and sorting
    /// happen in the update loop.
    /// </summary>
    private readonly Queue<RemoteStateSnapshot> _unprocessedServerSnapshots = new Queue<RemoteStateSnapshot>();

    /// <summary>
    /// The stored snapshots that enclose the render time; both stay null until at least two
    /// snapshots exist.
    /// </summary>
    private RemoteStateSnapshot _from;
    private RemoteStateSnapshot _to;
    /// <summary>
    /// Seconds the local clock must still gain (positive) or lose (negative) to line up with the
    /// server.
    /// </summary>
    private float _timeDebt;
    /// <summary>
    /// On the server this is the fixed-step counter written into each message; on a client it is
    /// the locally advanced estimate of the server frame.
    /// </summary>
    private int _currentFrame;
    /// <summary>
    /// Client time left over below one fixed step.
    /// </summary>
    private float _accumlatedTime;

    public int ClientRenderedFrame { get; private set; }
    public float ClientLerpAmount { get; private set; }

    /// <summary>
    /// Reused for every outgoing message.
    /// </summary>
    private readonly NetworkWriter _networkWriter = new NetworkWriter();
    private float _nextStateSendTime;

    public static NetworkedPlayerStateManager Instance { get; private set; }

    [Client]
    public RemotePlayerStateSnapshot GetCurrentUnitRemotePlayerState(uint unitNetId) {
        if(!NetworkClient.active) { Debug.LogWarning("[Client] function 'Assets.Scripts.Units.Network.Remote.RemotePlayerStateSnapshot NetworkedPlayerStateManager::GetCurrentUnitRemotePlayerState(System.UInt32)' called on server"); return default(RemotePlayerStateSnapshot); }
        // Null until snapshots exist, and null if the unit is absent from _from.
        if(_from == null) { return null; }
        RemotePlayerStateSnapshot from;

        if(!_from.Snapshots.TryGetValue(unitNetId, out from)) { return null; }

        // The later endpoint is the first stored snapshot after _from that contains this unit,
        // which can lie beyond _to when the unit is missing from _to.
        RemoteStateSnapshot to = _snapshots.FirstOrDefault(snapshot => snapshot.Frame > _from.Frame && snapshot.Snapshots.ContainsKey(unitNetId));

        if(to == null) { return null; }

        // Unclamped, so a lerp amount above 1 extrapolates past the later snapshot.
        RemotePlayerStateSnapshot remoteUnitState = RemotePlayerStateSnapshot.LerpUnclamped(from, to.Snapshots[unitNetId], ClientLerpAmount);
        return remoteUnitState;
    }

    [ClientCallback]
    private void UpdateClient() {
        if(!NetworkClient.active) { return; }
        // Runs only on a pure client, not a host, and only while the game is running and
        // connected.
        if(!WelrenexNetworkManager.IsClient || WelrenexNetworkManager.IsServer || CobraStateMachine.Instance.GameState != GameStateType.Running || !WelrenexNetworkManager.Instance.IsConnected) { return; }

        float smoothedTimePassage = 0.0f;

        // The debt moves toward zero by at most the smoothing share of this frame: with a debt of
        // 0.05 s, a deltaTime of 0.016 and 0.01, this frame gains 0.00016 s and the debt drops to
        // 0.04984.
        if(_timeDebt != 0.0f) {
            if(_timeDebt < 0.0f) {
                smoothedTimePassage = Mathf.Max(_timeDebt, -Time.deltaTime * _timeSmoothingPercentPerFrame);
            } else {
                smoothedTimePassage = Mathf.Min(_timeDebt, Time.deltaTime * _timeSmoothingPercentPerFrame);
            }

            _timeDebt -= smoothedTimePassage;
        }

        _accumlatedTime += Time.deltaTime + smoothedTimePassage;

        // Real time becomes whole fixed frames, and the remainder is kept for the fraction below;
        // 0.05 s with a 0.02 step adds 2 frames and leaves 0.01.
        while(_accumlatedTime >= Time.fixedDeltaTime) {
            ++_currentFrame;
            _accumlatedTime -= Time.fixedDeltaTime;
        }

        // Processing after the frame advance lets a snap to a newer snapshot take effect before
        // the render frame is computed.
        ProcessQueuedServerStates();

        ClientRenderedFrame = _currentFrame - _interpolationFrameAmount;

        // With _currentFrame 100, an interpolation amount of 5 and 0.01 s into a 0.02 s step, the
        // render time is 95.5.
        float timeIntoFrame = (_accumlatedTime / Time.fixedDeltaTime);
        FindBoundingFrames(ClientRenderedFrame + timeIntoFrame);

        if(_from == null || _to == null) { return; }

        // Fraction of the way from _from to _to: with _from at 94, _to at 97 and a render time of
        // 95.5, this gives 0.5.
        ClientLerpAmount = (ClientRenderedFrame + timeIntoFrame - _from.Frame) / (_to.Frame - _from.Frame);
    }

    private void ProcessQueuedServerStates() {
        while(_unprocessedServerSnapshots.Count > 0) {
            RemoteStateSnapshot snapshot = _unprocessedServerSnapshots.Dequeue();

            // Only a snapshot newer than every stored one resynchronises the clock; the first
            // snapshot and late arrivals are only stored.
            if(_snapshots.Count > 0 && snapshot.Frame > _snapshots[_snapshots.Count - 1].Frame) {
                float serverDelay = NetworkUtil.GetDelayForLocalPlayer(snapshot.NetworkTimestamp);
                int frameDifference = snapshot.Frame - _currentFrame;

                // The target is the snapshot frame's time plus half the reported delay, minus the
                // time already accumulated; snapshot 120, local frame 118, step 0.02, delay 0.06
                // and 0.01 accumulated give 0.04 + 0.03 - 0.01 = 0.06 s.
                _timeDebt = ((frameDifference * Time.fixedDeltaTime) + (serverDelay / 2)) - _accumlatedTime;

                // A debt of at least _frameSnapTreshold steps is not smoothed, and the clock jumps
                // to the snapshot's frame; the 0.06 s example is 3 steps, below the default 10, so
                // it is smoothed.
                if(Mathf.Abs(_timeDebt) >= _frameSnapTreshold * Time.fixedDeltaTime) {
                    _timeDebt = 0.0f;
                    _accumlatedTime = 0.0f;
                    _currentFrame = snapshot.Frame;
                }
            }

            SnapshotInsertSort(snapshot);
        }
    }

    private void SnapshotInsertSort(RemoteStateSnapshot snapshot) {
        //Insert sort into snapshots

        if(_snapshots.Count == 0) {
            _snapshots.Add(snapshot);
            return;
        }

        // Scans from the newest end and places the snapshot right after the last entry with a
        // smaller frame; if no stored frame is smaller, the loop ends without inserting and the
        // snapshot is not kept.
        for(int i = _snapshots.Count - 1; i >= 0; --i) {
            if(snapshot.Frame > _snapshots[i].Frame) {
                _snapshots.Insert(i + 1, snapshot);
                break;
            }
        }
    }

    protected override void OnStartClientWithLocalPlayerControllerAssigned() {
        base.OnStartClientWithLocalPlayerControllerAssigned();

        // Id 54 matches StartMessage in SendState; the extra subscription registers the handler
        // again on the connection of each newly assigned local controller.
        PlayerControllerClient.Me.connectionToServer.RegisterHandler(54, OnReceivedWorldState);
        PlayerControllerClient.LocalPlayerControllerAssigned += () => {
            PlayerControllerClient.Me.connectionToServer.RegisterHandler(54, OnReceivedWorldState);
        };
    }

    [Client]
    private void OnReceivedWorldState(NetworkMessage netmsg) {
        if(!NetworkClient.active) { Debug.LogWarning("[Client] function 'System.Void NetworkedPlayerStateManager::OnReceivedWorldState(UnityEngine.Networking.NetworkMessage)' called on server"); return; }
        NetworkReader reader = netmsg.reader;
        // Read in the order SendState writes: frame, network timestamp, then the unit list.
        int frame = reader.ReadInt32();
        int networkTimestamp = reader.ReadInt32();

        ReadRemoteUnits(frame, networkTimestamp, reader);
    }

    private void FindBoundingFrames(float targetTime) {
        // Interpolation needs two snapshots; until then _from and _to keep their previous values.
        if(_snapshots.Count < 2) { return; }

        //Fast-track we're in between current _from and _to, don't bother trying to find a better frame
        if(_from != null && _to != null && targetTime >= _from.Frame && targetTime <= _to.Frame) { return; }

        if(_snapshots.Count == 2) {
            _from = _snapshots[0];
            _to = _snapshots[1];
            return;
        }

        // Pairs that lie wholly before twice the interpolation delay are pruned as the scan passes
        // them; a target of 95.5 with interpolation 5 gives 85.5, so a pair at 80 and 84 loses 80.
        float frameTooFarBehind = targetTime - (_interpolationFrameAmount * 2);
        int fromIndex = -1;

        for(int i = 0; i < _snapshots.Count - 1; ++i) {
            //Remove all the snapshots before 'too far behind'
            if(_snapshots[i].Frame < frameTooFarBehind && _snapshots[i+ 1].Frame < frameTooFarBehind) {
                _snapshots.RemoveAt(i);
                // Stepping back re-examines the element that slid into this index.
                --i;
            } else if(_snapshots[i].Frame <= targetTime && _snapshots[i + 1].Frame >= targetTime) {
                fromIndex = i;
                break;
            }
        }

        // When no pair brackets the target, the two newest snapshots are used and the lerp amount
        // can fall outside 0 to 1; pruning may also have left fewer than two.
        if(fromIndex == -1) {
            if(_snapshots.Count < 2) { return; }
            _from = _snapshots[_snapshots.Count - 2];
            _to = _snapshots[_snapshots.Count - 1];
        } else {
            _from = _snapshots[fromIndex];
            _to = _snapshots[fromIndex + 1];
        }
    }

    [Client]
    private void ReadRemoteUnits(int frame, int networkTimestamp, NetworkReader reader) {
        if(!NetworkClient.active) { Debug.LogWarning("[Client] function 'System.Void NetworkedPlayerStateManager::ReadRemoteUnits(System.Int32,System.Int32,UnityEngine.Networking.NetworkReader)' called on server"); return; }
        RemoteStateSnapshot snapshot = new RemoteStateSnapshot(frame, networkTimestamp);

        // A one-byte count, matching the cast in SendState, so a message carries at most 255
        // units.
        byte amountOfRemoteUnits = reader.ReadByte();

        for(int i = 0; i < amountOfRemoteUnits; ++i) {
            RemotePlayerStateSnapshot remote = new RemotePlayerStateSnapshot();
            remote.Read(reader);

            // The state goes into the snapshot even when the unit cannot be found locally below,
            // so it stays available for interpolation.
            snapshot.Snapshots.Add(remote.NetId.Value, remote);

            //Read values from state and send to unit
            GameObject unit = ClientScene.FindLocalObject(remote.NetId);

            //Unit isn't available on the client - expected - we just wait for a new packet when it is there - we throw away the data from this packet since it's 'too old'
            if(unit == null) {
                continue;
            }

            RemoteNetworkedUnit remoteNetworkedUnit = unit.GetComponent<RemoteNetworkedUnit>();

            //Unit is on the client or remote script hasn't initialized yet, we'll throw away the data from this packet since it's 'too old'
            if(remoteNetworkedUnit == null) {
                continue;
            }

            remoteNetworkedUnit.HandleReceivedUnitState(remote);
        }

        // Queued rather than inserted at once, so clock correction runs in UpdateClient.
        _unprocessedServerSnapshots.Enqueue(snapshot);
    }

    [ServerCallback]
    private void UpdateServer() {
        if(!NetworkServer.active) { return; }

        // Throttles sending; at 20 updates per second, each send schedules the next one 0.05 s
        // later.
        if(!isServer || CobraStateMachine.Instance.GameState != GameStateType.Running || _nextStateSendTime > Time.time) { return; }

        _nextStateSendTime = Time.time + (1.0f / _updatesPerSecond);

        SendState();
    }

    private void SendState() {
        for(int i = 0; i < NetworkServer.connections.Count; ++i) {
            NetworkConnection connection = NetworkServer.connections[i];

            // Skips connections without a ready player object.
            if(connection == null || !connection.isReady || connection.playerControllers.Count == 0) { continue; }

            GameObject player = connection.playerControllers[0].gameObject;

            if(player == null) { continue; }

            PlayerProxy proxy = player.GetComponent<PlayerProxy>();

            if(proxy == null) { continue; }

            PlayerControllerServer playerController = proxy.ServerController;

            // Bots, players who are not logged in and reconnecting players receive nothing.
            if(playerController == null || playerController.IsBot || !playerController.IsLoggedIn || playerController.IsReconnecting) { continue; }

            _networkWriter.StartMessage(54);
            _networkWriter.Write(_currentFrame);
            _networkWriter.Write(NetworkTransport.GetNetworkTimestamp());
            // Each player gets only units other than its own that are alive, have a remote
            // component whose state changed, and list this connection among their NetworkIdentity
            // observers.
            List<BaseUnit> unitsToSend = UnitManager.AllUnits.Where(unit => unit != playerController.Unit && unit.Damageable != null && unit.Damageable.IsAlive && unit.NetworkController.RemoteNetworkedUnit != null && unit.NetworkController.RemoteNetworkedUnit.DidStateChange && unit.NetworkController.RemoteNetworkedUnit.GetComponent<NetworkIdentity>().observers.Contains(connection)).ToList();
            _networkWriter.Write((byte)unitsToSend.Count);

            foreach(BaseUnit unit in unitsToSend) {
                unit.NetworkController.RemoteNetworkedUnit.WriteStateToNetworkWriter(_networkWriter);
            }

            _networkWriter.FinishMessage();
            connection.SendWriter(_networkWriter, 1);
            connection.FlushChannels();
        }

        // Flags are cleared only after every connection has been written, so each player sees the
        // same round of changes; a unit skipped for a player who did not observe it is not resent
        // unless it changes again.
        foreach(BaseUnit unit in UnitManager.AllUnits) {
            if(unit.NetworkController.RemoteNetworkedUnit == null) { continue; }
            unit.NetworkController.RemoteNetworkedUnit.MarkStateChange(false);
        }

        if(DataSent != null) {
            DataSent(_currentFrame);
        }
    }

    private void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Clears the singleton only if it still points here, so that another instance's Awake is not
    /// undone.
    /// </summary>
    protected override void OnInternalDestroy() {
        if(Instance == this) {
            Instance = null;
        }

        DataSent = null;
    }

    private void Update() {
        UpdateClient();
        UpdateServer();
    }

    private void FixedUpdate() {
        FixedUpdateServer();
    }

    private void FixedUpdateServer() {
        // Only the server counts fixed steps; clients advance _currentFrame from real time in
        // UpdateClient.
        if(!isServer) { return; }
        ++_currentFrame;
    }
}
