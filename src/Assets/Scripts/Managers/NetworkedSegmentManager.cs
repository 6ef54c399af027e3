/*
 * Keeps a level built from segments in step between a UNet server and its clients. The server
 * picks a segment and spawns it through SegmentManager in a coroutine. It then recomputes the play
 * bounds and sends the segment name by ClientRpc so remote clients spawn it in their own
 * coroutine. On login or reconnect the server sends one client a targeted snapshot: active segment
 * names, dead building indexes, a block index, a building offset and the round id. The client then
 * rebuilds everything or only patches destroyed blocks. While a client is loading, block
 * destructions and segment spawns that arrive are queued and replayed when loading completes.
 */
using MideRel.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Data;
using Assets.Scripts.LevelDesign;
using UnityEngine;
using UnityEngine.Networking;
using RSG;
using Types;
using System.Linq;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// ClientRpcs here use channel 4 and the targeted snapshots use channel 5, so both channel
    /// indexes must exist in the network configuration.
    /// </summary>
    [NetworkSettings(sendInterval = 0.1f, channel = 4)]
    public class NetworkedSegmentManager : NetworkBehaviour
    {
        /// <summary>
        /// Raised on a remote client after a full rebuild from a login or new-round reconnect
        /// snapshot, just before OnCompletedLoadingAllSegments runs, so listeners still see
        /// IsClientLoadingSegment as true.
        /// </summary>
        public static event Action ClientJoinedActiveRound;
        /// <summary>
        /// Raised only when a reconnect snapshot carries the round id the client already holds,
        /// after blocks, buildings and bounds have been patched.
        /// </summary>
        public static event Action ClientReconnectedDuringSameRound;
        /// <summary>
        /// Raised on the server after the spawn coroutine has updated the bounds and before the
        /// spawn RPC is sent, so listeners already see the new ActiveGameBounds.
        /// </summary>
        public static event Action PostSegmentSpawnServer;
        /// <summary>
        /// Raised by UpdateBounds on both server and clients whenever the bounds are recomputed
        /// successfully.
        /// </summary>
        public static event Action<Bounds> GameBoundsChanged;

        /// <summary>
        /// Action is invoked when a client has finished spawning a segment
        /// </summary>
        public static event PostSegmentSpawnClientDelegate PostSegmentSpawnClient;

        /// <summary>
        /// Center and extents are read from ActiveGameBounds right after UpdateBounds in the client
        /// completion handlers.
        /// </summary>
        public delegate void PostSegmentSpawnClientDelegate(string segmentName, Vector3 center, Vector3 extents);

        /// <summary>
        /// Set true when a client spawn starts and false in the completion handlers or
        /// ResetSegmentClient; while true, RpcDestroyBlock and RpcSpawnSegment queue their work
        /// instead of applying it.
        /// </summary>
        public bool IsClientLoadingSegment { get; private set; }

        /// <summary>
        /// Written by UpdateBounds; the public setter lets other code overwrite it until the next
        /// recompute.
        /// </summary>
        public Bounds ActiveGameBounds { get; set; }

        /// <summary>
        /// Assigned in Awake by the first instance; a later instance removes its own component and
        /// leaves this reference unchanged.
        /// </summary>
        public static NetworkedSegmentManager Instance { get; private set; }

        /// <summary>
        /// Passed to SegmentManager.Init only on pure clients; a host never uses it because
        /// OnStartClient returns early when isServer is true.
        /// </summary>
        [RangeAttribute(0, 100)]
        [SerializeField, Tooltip("The number of elements the segment should spawn per frame on the Client")]
        private int _numberOfElementsToSpawnPerFrameClient = 10;

        /// <summary>
        /// Passed to SegmentManager.Init in OnStartServer, which also covers the host.
        /// </summary>
        [RangeAttribute(0,100)]
        [SerializeField, Tooltip("The number of elements the segment should spawn per frame on the Server")]
        private int _numberOfElementsToSpawnPerFrameServer = 30;

        #region Server side variables

        /// <summary>
        /// The server sets this before each spawn so the value is synced to clients; clients also
        /// assign it locally so PostSegmentSpawnClient reports the name being loaded.
        /// </summary>
        [SyncVar]
        private string _currentSyncedSegmentName;

        #endregion

        #region Client side variables

        // If the client is not ready to spawn another segment, we will save the last requested segment name.
        private string _awaitingSegmentToSpawnName = string.Empty;
        
        // Stores the block indexes pending segment loading completion to be destroyed
        private readonly List<byte> _awaitingDestroyedBlocksIndexes = new List<byte>();

        #endregion

        #region Unity methods

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                // Destroying only the component leaves the duplicate's GameObject alive.
                Destroy(this);

                return;
            }

            Instance = this;
        }

        #endregion

        #region Server only methods

        /// <summary>
        /// Runs on a dedicated server and on a host; the two subscriptions are removed again in
        /// OnDestroy.
        /// </summary>
        public override void OnStartServer()
        {
            base.OnStartServer();

            SegmentManager.Init(true, _numberOfElementsToSpawnPerFrameServer);

            // Bind player connection callbacks:
            PlayerControllerServer.PlayerLoggedIn += OnPlayerLoggedIn;
            PlayerControllerServer.PlayerReconnected += OnPlayerReconnected;
        }

        [Server]
        private void OnPlayerLoggedIn(PlayerControllerServer playerController)
        {
            // Bots get no snapshot, so no TargetRpc is sent for them.
            if (playerController.IsBot)
                return;
            
            var connectionToClient = playerController.connectionToClient;
            var deadBuildingsIndexesArray = NetworkedBuildingManager.Instance.GetDeadBuildingsIndexArray();
            var activeSegmentsNames = SegmentManager.ActiveSegmentsNames.ToArray();

            // Sent to the client as firstBlockIndex; on a same-round reconnect the client destroys
            // its local blocks whose indexes are below this value.
            var lastDestroyedBlockIndex = SegmentManager.LastDestroyedBlockIndex;
            var buildingIndexOffset = SegmentManager.BuildingIndexOffset;
            var roundIdString = RoundData.RoundId;
            
            TargetPlayerLoggedIn(
                connectionToClient,
                activeSegmentsNames,
                deadBuildingsIndexesArray,
                lastDestroyedBlockIndex,
                buildingIndexOffset,
                roundIdString);
        }

        /// <summary>
        /// Builds the same snapshot as OnPlayerLoggedIn; the client decides between a rebuild and a
        /// patch by comparing the round id.
        /// </summary>
        [Server]
        private void OnPlayerReconnected(PlayerControllerServer playerController)
        {
            if (playerController.IsBot)
                return;

            var connectionToClient = playerController.connectionToClient;
            var deadBuildingsIndexesArray = NetworkedBuildingManager.Instance.GetDeadBuildingsIndexArray();
            var activeSegmentsNames = SegmentManager.ActiveSegmentsNames.ToArray();

            var lastDestroyedBlockIndex = SegmentManager.LastDestroyedBlockIndex;
            var buildingIndexOffset = SegmentManager.BuildingIndexOffset;
            var roundId = RoundData.RoundId;
            
            TargetPlayerReconnected(
                connectionToClient,
                activeSegmentsNames,
                deadBuildingsIndexesArray,
                lastDestroyedBlockIndex,
                buildingIndexOffset,
                roundId);
        }

        [Server]
        public IPromise SpawnSegmentServerPromise(GameModeType gameModeType)
        {
            // The map comes from MapSelectionManager's random pick; the game mode argument does
            // not affect the choice here.
            var segmentData = MapSelectionManager.GetRandomAvailableMap();

            return InternalSpawnSegmentServerPromise(segmentData);
        }

        [Server]
        public IPromise SpawnSegmentServerPromise(string segmentName = "")
        {
            // The name, including the empty default, is resolved by SegmentManager.GetSegment, and
            // a null result makes the promise reject.
            var segmentData = SegmentManager.GetSegment(segmentName);

            return InternalSpawnSegmentServerPromise(segmentData);
        }

        [Server]
        private IPromise InternalSpawnSegmentServerPromise(SegmentData segmentData)
        {
            // The returned promise is rejected at once for null data; otherwise it resolves only
            // at the end of the spawn coroutine, after clients were sent the RPC.
            var promise = new Promise();

            if (segmentData == null)
            {
                promise.Reject(new Exception("Unable to InternalSpawnSegmentServerPromise because SegmentData is null"));

                return promise;
            }

            // The synced name changes as soon as the spawn starts, before the segment actually
            // exists on the server.
            _currentSyncedSegmentName = segmentData.name;

            StartCoroutine(SpawnSegmentServerCoroutine(segmentData, promise));
            Debug.Log("Spawning new segment: " + segmentData.name);

            return promise;
        }

        [Server]
        private IEnumerator SpawnSegmentServerCoroutine(SegmentData segmentData, Promise promise)
        {
            // Order matters: spawn, then bounds, then the server event, then the client RPC, then
            // resolve, so each later step sees the finished segment.
            yield return SegmentManager.SpawnSegment(segmentData);

            UpdateBounds();
            
            PostSegmentSpawnServer.SafeInvoke();

            RpcSpawnSegment(segmentData.name);

            promise.Resolve();
        }

        [Server]
        public void ResetSegmentServer()
        {
            // The server clears round data, segments and buildings first, then tells remote
            // clients to clear theirs, including their queued work.
            RoundData.Reset();

            SegmentManager.DestroyAllSegments();

            NetworkedBuildingManager.Instance.Cleanup();

            RpcResetSegment();
        }

        #endregion

        #region Client side methods

        /// <summary>
        /// On a host OnStartServer has already called SegmentManager.Init in server mode, so the
        /// client side only registers a ClientOnly spawn authority instead of initializing a second
        /// time.
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();

            // This is important for host mode
            if (isServer)
            {
                SegmentManager.AddSpawnAuthority(SpawnAuthorityType.ClientOnly);
                return;
            }

            SegmentManager.Init(false, _numberOfElementsToSpawnPerFrameClient);
        }

        [Client, ClientRpc(channel = 4)]
        private void RpcDestroyBlock(byte blockIndex)
        {
            if (isServer)
            {
                // Host does not need to handle this message
                return;
            }
            
            // Block indexes received during a load are replayed by the completion handler; the
            // queued path skips UpdateBounds because the handler recomputes bounds afterwards.
            if (IsClientLoadingSegment)
            {
                _awaitingDestroyedBlocksIndexes.Add(blockIndex);
            }
            else
            {
                SegmentManager.DestroyBlock(blockIndex);

                UpdateBounds();
            }
        }

        [Client]
        private IPromise InternalSpawnSegmentClient(string segmentName)
        {
            var promise = new Promise();

            // The flag is raised before the coroutine starts so any RPC that arrives during the
            // load is queued.
            IsClientLoadingSegment = true;

            _currentSyncedSegmentName = segmentName;

            StartCoroutine(SpawnSegmentClientCoroutine(segmentName, promise));
            Debug.Log("Client is spawning a segment");

            return promise;
        }

        [Client]
        private IEnumerator SpawnSegmentClientCoroutine(string segmentName, Promise promise)
        {
            // The promise has no reject path here, so a Done callback runs only once
            // SpawnClientSegment has finished.
            yield return SegmentManager.SpawnClientSegment(segmentName);

            promise.Resolve();
        }

        [Client]
        private IPromise InternalSpawnSegmentsClient(string[] segmentsNames, byte firstBlockIndex, ushort buildingIndexOffset)
        {
            var promise = new Promise();

            // ResetSegmentClient drops queued blocks and any queued segment name and clears the
            // loading flag, which is raised again on the next line.
            ResetSegmentClient();

            IsClientLoadingSegment = true;

            // The last name in the array is reported as the current segment; an empty array throws
            // IndexOutOfRangeException here, after the reset already ran.
            _currentSyncedSegmentName = segmentsNames[segmentsNames.Length - 1];

            StartCoroutine(SpawnSegmentsClientCoroutine(segmentsNames, firstBlockIndex, buildingIndexOffset, promise));

            return promise;
        }

        [Client]
        private IEnumerator SpawnSegmentsClientCoroutine(string[] segmentsNames, byte firstBlockIndex, ushort buildingIndexOffset, Promise promise)
        {
            yield return SegmentManager.SpawnClientSegments(segmentsNames, firstBlockIndex, buildingIndexOffset);

            promise.Resolve();
        }

        [Client]
        private void ClientReconnectedDuringSameRoundAndSegment(ushort[] deadBuildingIndexArray, byte serverFirstBlockIndex, ushort buildingIndexOffset)
        {
            // Example: local first block 3 and server first block 6 give indexes 3, 4 and 5 to
            // destroy; if the server index is not above the local one the list stays empty.
            var blocksToDestroyIndexes = new List<byte>();
            var localFirstBlock = SegmentManager.GetFirstBlock();

            if (localFirstBlock == null)
            {
                Debug.LogError("No first block in segment manager on user reconnection!");

                return;
            }

            var localFirstBlockIndex = localFirstBlock.Value.Index;

            // Update the destroyed blocks
            for (byte i = localFirstBlockIndex; i < serverFirstBlockIndex; i++)
            {
                blocksToDestroyIndexes.Add(i);
            }

            // Applied at once, without the loading check used in RpcDestroyBlock; the helper
            // clears this temporary list afterwards.
            TryCheckIfShouldDestroyBlocks(blocksToDestroyIndexes);

            // The offset is set before the dead buildings are destroyed.
            NetworkedBuildingManager.Instance.SetClientBuildingIndexOffset(buildingIndexOffset);

            // Update dead buildings
            if (!deadBuildingIndexArray.IsNullOrEmpty())
            {
                NetworkedBuildingManager.Instance.DestroyClientBuildingsOnLogin(deadBuildingIndexArray);
            }

            UpdateBounds();

            // When in the same round and active segment, simply mark client as ready
            ClientReconnectedDuringSameRound.SafeInvoke();
        }

        [Client]
        private void OnCompletedLoadingAllSegments(ushort[] deadBuildingIndexArray)
        {
            // The flag is cleared before replaying queued work so that
            // TryCheckIfShouldSpawnAnotherSegment can start the next load.
            IsClientLoadingSegment = false;

            MonoSingleton<GameUIManager>.instance.HideLoading();

            // Blocks destroyed by the server during the full load are applied now, and the helper
            // empties the queue.
            TryCheckIfShouldDestroyBlocks(_awaitingDestroyedBlocksIndexes);
            
            // Update dead buildings
            if (!deadBuildingIndexArray.IsNullOrEmpty())
            {
                NetworkedBuildingManager.Instance.DestroyClientBuildingsOnLogin(deadBuildingIndexArray);
            }

            UpdateBounds();

            // Invoked after UpdateBounds so the reported center and extents include blocks
            // destroyed while loading.
            PostSegmentSpawnClient?.Invoke(_currentSyncedSegmentName, ActiveGameBounds.center, ActiveGameBounds.extents);

            // Called last; if a segment name was queued, it raises IsClientLoadingSegment again
            // and starts the next load.
            TryCheckIfShouldSpawnAnotherSegment();
        }

        [Client]
        private void OnCompletedLoadingSegment()
        {
            MonoSingleton<GameUIManager>.instance.HideLoading();

            IsClientLoadingSegment = false;

            TryCheckIfShouldDestroyBlocks(_awaitingDestroyedBlocksIndexes);

            // Unlike the full-load handler, which destroys the dead-building list from the
            // snapshot, a single spawn lets NetworkedBuildingManager apply its own pending
            // destructions.
            NetworkedBuildingManager.Instance.TryDestroyBuildingsAwaitingDestruction();

            UpdateBounds();

            PostSegmentSpawnClient?.Invoke(_currentSyncedSegmentName, ActiveGameBounds.center, ActiveGameBounds.extents);

            TryCheckIfShouldSpawnAnotherSegment();
        }

        [Client, ClientRpc(channel = 4)]
        private void RpcSpawnSegment(string segmentName)
        {
            if (isServer)
            {
                // Host does not need to handle this message, it has already spawned the segment
                return;
            }

            // Only the newest name is kept, so a spawn that arrives while another is still queued
            // overwrites it.
            if (IsClientLoadingSegment)
            {
                _awaitingSegmentToSpawnName = segmentName;
            }
            else
            {
                InternalSpawnSegmentClient(segmentName).Done(OnCompletedLoadingSegment);
            }
        }

        [Client, ClientRpc(channel = 4)]
        private void RpcResetSegment()
        {
            if (isServer)
            {
                // Host does not need to handle this message, it has already spawned the segment
                return;
            }

            ResetSegmentClient();
        }

        /// <summary>
        /// Clears the passed list after destroying each index, so passing the queue field empties
        /// it; bounds are left to the caller.
        /// </summary>
        [Client]
        private void TryCheckIfShouldDestroyBlocks(List<byte> awaitingDestroyedBlocksIndexes)
        {
            if (awaitingDestroyedBlocksIndexes.IsNullOrEmpty())
                return;

            foreach (var awaitingDestroyedBlockIndex in awaitingDestroyedBlocksIndexes)
            {
                SegmentManager.DestroyBlock(awaitingDestroyedBlockIndex);
            }

            awaitingDestroyedBlocksIndexes.Clear();
        }

        [Client]
        private void TryCheckIfShouldSpawnAnotherSegment()
        {
            // A queued name survives when the game is not running, but it is only checked again by
            // a later completion handler.
            if (!CobraStateMachine.Instance.GameState.IsRunningState() ||
                string.IsNullOrEmpty(_awaitingSegmentToSpawnName))
                return;

            var awaitingSegmentName = _awaitingSegmentToSpawnName;

            // Set to null rather than empty; IsNullOrEmpty treats both the same.
            _awaitingSegmentToSpawnName = null;

            InternalSpawnSegmentClient(awaitingSegmentName).Done(OnCompletedLoadingSegment);
        }
        
        [Client]
        private void ResetSegmentClient()
        {
            _awaitingDestroyedBlocksIndexes.Clear();

            _awaitingSegmentToSpawnName = string.Empty;

            SegmentManager.DestroyAllSegments();

            NetworkedBuildingManager.Instance.Cleanup();

            // Cleared last, so a reset during a load lets the next RpcSpawnSegment spawn at once
            // instead of queuing.
            IsClientLoadingSegment = false;
        }

        [TargetRpc(channel = 5)]
        private void TargetPlayerLoggedIn(NetworkConnection connectionToClient, string[] activeSegmentNames, ushort[] deadBuildingsIndexArray, byte firstBlockIndex, ushort buildingIndexOffset, string roundId)
        {
            if (isServer)
            {
                // Host does not need to handle this message, it has already spawned the segment
                return;
            }

            // Snapshots are ignored while the client's state machine is idle or restarting a
            // round.
            if (!TryCheckIfClientIsJoiningOngoingSession())
            {
                return;
            }

            // The round id is stored before the rebuild so a later reconnect compares against this
            // round.
            RoundData.SetRoundId(roundId);

            InternalSpawnSegmentsClient(activeSegmentNames, firstBlockIndex, buildingIndexOffset).Done(() =>
            {
                ClientJoinedActiveRound.SafeInvoke();

                OnCompletedLoadingAllSegments(deadBuildingsIndexArray);
            });
        }

        [TargetRpc(channel = 5)]
        private void TargetPlayerReconnected(NetworkConnection connectionToClient, string[] activeSegmentNames, ushort[] deadBuildingsIndexArray, byte firstBlockIndex, ushort buildingIndexOffset, string roundId)
        {
            if (isServer)
            {
                // Host does not need to handle this message, it has already spawned the segment
                return;
            }
            
            if (!TryCheckIfClientIsJoiningOngoingSession())
            {
                return;
            }

            // If the round changed since the last sync, perform this logic
            if (roundId != RoundData.RoundId)
            {
                RoundData.SetRoundId(roundId);

                InternalSpawnSegmentsClient(activeSegmentNames, firstBlockIndex, buildingIndexOffset).Done(() =>
                {
                    ClientJoinedActiveRound.SafeInvoke();

                    OnCompletedLoadingAllSegments(deadBuildingsIndexArray);
                });
            }
            else
            {
                ClientReconnectedDuringSameRoundAndSegment(deadBuildingsIndexArray, firstBlockIndex, buildingIndexOffset);
            }
        }
        
        [Client]
        private bool TryCheckIfClientIsJoiningOngoingSession()
        {
            // Returns false only for IdleGameServer and RestartRound; every other state accepts
            // the snapshot.
            return CobraStateMachine.Instance.GameState != GameStateType.IdleGameServer && CobraStateMachine.Instance.GameState != GameStateType.RestartRound;
        }

        #endregion

        #region Private methods
        
        private void OnDestroy()
        {
            // Only the live singleton clears the static events, so the duplicate removed in Awake
            // leaves existing subscribers in place.
            if (Instance == this)
            {
                PostSegmentSpawnServer = null;

                PostSegmentSpawnClient = null;

                ClientJoinedActiveRound = null;

                ClientReconnectedDuringSameRound = null;

                GameBoundsChanged = null;
            }

            // Runs for every instance; removing a handler that was never added has no effect.
            PlayerControllerServer.PlayerLoggedIn -= OnPlayerLoggedIn;
            PlayerControllerServer.PlayerReconnected -= OnPlayerReconnected;
        }

        private void UpdateBounds()
        {
            Debug.Log("Updating bounds");
            
            var lastBlock = SegmentManager.GetLastBlock();
            var firstBlock = SegmentManager.GetFirstBlock();

            // If either end block is missing, the bounds, walls, camera and event are all left
            // untouched.
            if (!lastBlock.HasValue || !firstBlock.HasValue)
            {
                Debug.LogError("Failed to get block data from SegmentManager");

                return;
            }

            // Example: first block at x 0 with width 10 and last block at x 40 with width 10 give
            // left -5, right 45, center 20 and width 50.
            var leftBound = firstBlock.Value.Position.x - firstBlock.Value.Width / 2;
            var rightBound = lastBlock.Value.Position.x + lastBlock.Value.Width / 2;
            var center = (leftBound + rightBound) / 2;
            var width = rightBound - leftBound;
            var position = new Vector2(center, 0f);
            // The bounds height comes from SegmentManager.GetSegmentDepth; position and size are
            // converted with AsVector3 before building the Bounds.
            var size = new Vector2(width, SegmentManager.GetSegmentDepth());
            var newBounds = new Bounds(position.AsVector3(), size.AsVector3());

            ActiveGameBounds = newBounds;
                            
            // The same bounds go to the walls, the camera when present, and GameBoundsChanged
            // subscribers, in that order.
            MonoSingleton<WallsController>.instance.WallsBounds = newBounds;
            
            // CameraManager is null in host mode when server running without any client
            if (MonoSingleton<CameraManager>.instance != null)
            {
                MonoSingleton<CameraManager>.instance.Bounds = newBounds;
            }
            
            GameBoundsChanged.SafeInvoke(newBounds);
        }

        #endregion
    }
}
