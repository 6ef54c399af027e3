/*
 * Relays per-player data from server to client as network messages, with subclasses supplying the
 * message type and the read, write, accumulate and clear logic. On the client that owns the local
 * player, a handler is registered for that message type and hands each reader to ReadData. On the
 * server, non-bot players hook their controller's UnitSpawned event. Each spawn attaches a
 * CallbackNetworkSender that calls WriteDataCallbackMessage every _updateRate seconds. Accumulated
 * data is cleared after every write and on each game-state change. The first active-scene change
 * drops the static subscriptions and calls ClearEventListeners.
 */
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;

namespace Assets.Scripts.Player {
    public abstract class BasePlayerDataAccumulator : NestedProxyObject {
        [SerializeField]
        [Tooltip("Time interval to send updates to the player")]
        [Range(0.01f, 1f)]
        private float _updateRate = 0.2f;
        private PlayerControllerServer _player;

        protected BaseUnit Unit { get; private set; }

        protected abstract GameNetworkMessageType DataMessageType { get; }

        public override void OnStartLocalPlayer() {
            base.connectionToServer.RegisterHandler((short) DataMessageType, OnDataReceived);
        }

        private void OnDataReceived(NetworkMessage netMsg) {
            // Messages that arrive before the local client controller exists are dropped, so
            // ReadData never sees them.
            if (PlayerControllerClient.Me == null) {
                Debug.LogWarning("Received data message while no player controller is present!");
                return;
            }
            var reader = netMsg.reader;
            ReadData(reader);
        }

        public override void OnStartServer() {
            base.OnStartServer();
            _player = GetComponent<PlayerControllerServer>();
            if (_player == null) {
                Debug.LogError("BasePlayerDataAccumulator must be placed on the BasePlayerController!");
                // Destroy(this) removes only this component, not the player object.
                Destroy(this);
                return;
            }
            // For bot controllers the component removes itself before subscribing, so no sender is
            // ever attached.
            if (_player.ServerController.IsBot) {
                Destroy(this);
                return;
            }
            _player.ServerController.UnitSpawned += PlayerOnUnitSpawned;
        }

        private void OnDestroy() {
            // OnDestroy also runs when OnStartServer never ran or never assigned _player, so
            // unsubscribing must be guarded.
            if (_player == null || _player.ServerController == null) return;
            _player.ServerController.UnitSpawned -= PlayerOnUnitSpawned;
        }

        protected abstract void ClearEventListeners();

        protected abstract void ReadData(NetworkReader reader);

        protected abstract void CleanAccumulatedData();

        protected abstract bool HasDataToWrite();

        protected abstract void WriteAccumulatedData(NetworkWriter networkWriter);

        protected abstract void OnUnitSpawnedServer(PlayerControllerServer player, BaseUnit baseUnit);

        private void PlayerOnUnitSpawned(PlayerControllerServer player, BaseUnit baseUnit) {
            // The "!this" test uses Unity's overloaded bool to catch a component that is already
            // destroyed but still referenced by the event.
            if (!this || GameObjectExtensions.IsNullOrDestroyed(gameObject)) {
                Debug.LogError("Tried to add CallbackNetworkSender to BasePlayerDataAccumulator, but gameObject is already null or destroyed");
                return;
            }
            Unit = baseUnit;
            var callbackSender = NetworkSender.AddToGameObject<CallbackNetworkSender>(this, _updateRate, 3, true);
            if (callbackSender == null) {
                Debug.LogError("CallbackNetworkSender is null");
                return;
            }
            callbackSender.WriteMessageCallback = WriteDataCallbackMessage;
            // This static subscription is removed only in the scene-change handler.
            CobraStateMachine.GameStateChanged += OnGameStateChanged;
            // When the unit dies, its sender is destroyed and periodic writes stop until a new
            // spawn attaches another sender.
            Unit.Damageable.Died += damageable => { Destroy(callbackSender);};
            OnUnitSpawnedServer(player, baseUnit);
        }

        private void OnGameStateChanged(GameStateType gameStateType) {
            CleanAccumulatedData();
        }

        private bool WriteDataCallbackMessage(NetworkWriter networkWriter) {
            // Returns false without writing if there is no live unit, the game is not Running, or
            // the subclass reports nothing to send.
            if (Unit == null || !Unit.Damageable.IsAlive || CobraStateMachine.Instance.GameState != GameStateType.Running || !HasDataToWrite()) return false;

            networkWriter.StartMessage((short) DataMessageType);
            WriteAccumulatedData(networkWriter);
            networkWriter.FinishMessage();
            // Clearing right after writing means each batch of accumulated data goes into exactly
            // one message.
            CleanAccumulatedData();
            return true;
        }

        private void Start()
        {
            UnityEngine.SceneManagement.SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
        }

        private void SceneManagerOnActiveSceneChanged(UnityEngine.SceneManagement.Scene arg0, UnityEngine.SceneManagement.Scene scene)
        {
            // The handler unsubscribes itself, so cleanup runs only on the first scene change
            // after Start.
            UnityEngine.SceneManagement.SceneManager.activeSceneChanged -= SceneManagerOnActiveSceneChanged;
            CobraStateMachine.GameStateChanged -= OnGameStateChanged;
            ClearEventListeners();
        }
    }
}
