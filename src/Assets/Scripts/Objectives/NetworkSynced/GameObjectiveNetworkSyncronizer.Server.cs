/*
 * Carries objective progress from the server to clients through three synced values: army
 * progress, monster progress and the monster step. On the server it listens to
 * GameObjectiveManager's static progress events and writes the synced values, which marks them
 * dirty for sending at most once per second. On clients, OnDeserialize routes each changed value
 * through its hook, which stores it and raises the client events. OnStartClient replays the
 * current values through the same hooks so listeners also get the initial state. A static Instance
 * holds the first live component.
 */
namespace Assets.Scripts.Game.Objectives
{
    using System;
    using System.Runtime.InteropServices;
    using Assets.Scripts.Managers;
    using Assets.Scripts.Types;
    using UnityEngine;
    using UnityEngine.Networking;

    /// <summary>
    /// Syncronizes game objectives over network.
    /// </summary>
    [NetworkSettings(channel = 0, sendInterval = 1f)]
    public class GameObjectiveNetworkSyncronizer : NetworkBehaviour
    {
        public delegate void ObjectiveCompletedUpdated(int monsterProgressStep);

        public delegate void ObjectivesProgressUpdated(float armyProgress, float monsterProgress);

        #region ServerOld
        
        /// <summary>
        /// Dirty bit 1 marks this value, 2 marks monster progress and 4 marks the step; the
        /// serialization methods use the same bits.
        /// </summary>
        [SyncVar(hook = nameof(OnArmyObjectiveProgressSyncVarChanged))]
        private float _armyObjectiveProgressSyncVar;
        
        [SyncVar(hook = nameof(OnMonsterObjectiveProgressSyncVarChanged))]
        private float _monsterObjectiveProgressSyncVar;

        [SyncVar(hook = nameof(OnMonsterObjectiveStepProgressSyncVarChanged))]
        private int _monsterObjectiveStepProgressSyncVar;

        /// <summary>
        /// Set in Awake to the first component; later duplicates remove themselves, and OnDestroy
        /// clears it only if it still points here.
        /// </summary>
        public static GameObjectiveNetworkSyncronizer Instance { get; private set; }

        private void Awake()
        {
            // Destroy(this) removes only this component, not its GameObject.
            if (Instance != null && Instance != this)
            {
                Destroy(this);
                return;
            }

            Instance = this;
        }
        
        /// <summary>
        /// Called on client when objectives progress is updated (called once per sync var).
        /// </summary>
        public event ObjectivesProgressUpdated OnObjectivesProgressUpdatedClient;
        
        /// <summary>
        /// Called on client when objective step is completed
        /// </summary>
        public event ObjectiveCompletedUpdated OnObjectiveCompletedClient;
        
        public override void OnStartClient()
        {
            base.OnStartClient();
            // Pushes the values received in the initial state through the hooks, because
            // OnDeserialize assigns them directly without calling the hooks.
            OnMonsterObjectiveProgressSyncVarChanged(_monsterObjectiveProgressSyncVar);
            OnArmyObjectiveProgressSyncVarChanged(_armyObjectiveProgressSyncVar);
            OnMonsterObjectiveStepProgressSyncVarChanged(_monsterObjectiveStepProgressSyncVar);
        }
        
        [Client]
        private void OnMonsterObjectiveStepProgressSyncVarChanged(int step)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Game.Objectives.GameObjectiveNetworkSyncronizer::OnMonsterObjectiveStepProgressSyncVarChanged(System.Int32)' called on server");
                return;
            }

            // The hook must store the value itself; the field is written through the setter so the
            // getters see the new value.
            Network_monsterObjectiveStepProgressSyncVar = step;

            // A step of 0 is stored but raises no completion event.
            if (OnObjectiveCompletedClient == null || step == 0)
            {
                return;
            }
            
            OnObjectiveCompletedClient(step);
        }
        
        [Client]
        private void OnMonsterObjectiveProgressSyncVarChanged(float progress)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Game.Objectives.GameObjectiveNetworkSyncronizer::OnMonsterObjectiveProgressSyncVarChanged(System.Single)' called on server");
                return;
            }

            Network_monsterObjectiveProgressSyncVar = progress;
            TryCallProgressUpdatedEvent();
        }

        [Client]
        private void OnArmyObjectiveProgressSyncVarChanged(float progress)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Game.Objectives.GameObjectiveNetworkSyncronizer::OnArmyObjectiveProgressSyncVarChanged(System.Single)' called on server");
                return;
            }

            Network_armyObjectiveProgressSyncVar = progress;
            TryCallProgressUpdatedEvent();
        }

        [Client]
        private void TryCallProgressUpdatedEvent()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Game.Objectives.GameObjectiveNetworkSyncronizer::TryCallProgressUpdatedEvent()' called on server");
                return;
            }

            if (OnObjectivesProgressUpdatedClient == null)
            {
                return;
            }
            
            // Reads both fields after each single update, so when one packet changes both values
            // the event fires first with the new army value and the old monster value, then again
            // with both new.
            OnObjectivesProgressUpdatedClient(_armyObjectiveProgressSyncVar, _monsterObjectiveProgressSyncVar);
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // The events are static, so they keep this handler until OnDestroy removes it.
            GameObjectiveManager.ObjectiveProgressedServer += OnObjectiveProgressedServer;
            GameObjectiveManager.ObjectiveStepProgressedServer += OnObjectiveStepProgressedServer;
        }

        [Server]
        private void OnObjectiveProgressedServer(UnitMetaType unitMetaType, float progress)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Game.Objectives.GameObjectiveNetworkSyncronizer::OnObjectiveProgressedServer(Assets.Scripts.Types.UnitMetaType,System.Single)' called on client");
                return;
            }

            // Any meta type other than Army or Monster throws instead of being synced.
            switch (unitMetaType)
            {
                case UnitMetaType.Army:
                    Network_armyObjectiveProgressSyncVar = progress;
                    break;
                case UnitMetaType.Monster:
                    Network_monsterObjectiveProgressSyncVar = progress;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(unitMetaType), unitMetaType, null);
            }
        }

        private void OnObjectiveStepProgressedServer(UnitMetaType unitMetaType, int progressStep, int maxStep)
        {
            // Writes the step as the monster step whatever unitMetaType is passed; maxStep is not
            // used.
            Network_monsterObjectiveStepProgressSyncVar = progressStep;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
            // Drops all client progress listeners along with the static server subscriptions.
            OnObjectivesProgressUpdatedClient = null;
            GameObjectiveManager.ObjectiveProgressedServer -= OnObjectiveProgressedServer;
            GameObjectiveManager.ObjectiveStepProgressedServer -= OnObjectiveStepProgressedServer;
        }

        #region Accessors

        public float ArmyObjectiveProgress
        {
            get { return _armyObjectiveProgressSyncVar; }
        }

        public float MonsterObjectiveProgress
        {
            get { return _monsterObjectiveProgressSyncVar; }
        }

        public int MonsterObjectiveStepProgress
        {
            get { return _monsterObjectiveStepProgressSyncVar; }
        }

        #endregion
        
        #endregion
        #region Generated

        private void UNetVersion()
        {
        }
        
        public float Network_armyObjectiveProgressSyncVar {
            get { return _armyObjectiveProgressSyncVar; }
            [param: In]
            set
            {
                var newValue = value;
                // SetSyncVar stores the value and, when it differs, sets the dirty bit so the next
                // OnSerialize sends it.
                SetSyncVar(newValue, ref _armyObjectiveProgressSyncVar, 1U);
            }
        }
        
        public float Network_monsterObjectiveProgressSyncVar {
            get { return _monsterObjectiveProgressSyncVar; }
            [param: In]
            set
            {
                var newValue = value;
                SetSyncVar(newValue, ref _monsterObjectiveProgressSyncVar, 2U);
            }
        }
        
        public int Network_monsterObjectiveStepProgressSyncVar {
            get { return _monsterObjectiveStepProgressSyncVar; }
            [param: In]
            set
            {
                var newValue = value;
                SetSyncVar(newValue, ref _monsterObjectiveStepProgressSyncVar, 4U);
            }
        }
        
        /// <summary>
        /// Matches the sendInterval of 1 second given in NetworkSettings.
        /// </summary>
        public override float GetNetworkSendInterval()
        {
            return 1f;
        }
        
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            // Full state is written without a mask, in the fixed order army, monster, step, which
            // the initialState branch of OnDeserialize reads in the same order.
            if (forceAll)
            {
                writer.Write(_armyObjectiveProgressSyncVar);
                writer.Write(_monsterObjectiveProgressSyncVar);
                writer.WritePackedUInt32((uint)_monsterObjectiveStepProgressSyncVar);
                return true;
            }
            bool result = false;
            // The dirty mask is written once, ahead of the first changed value; with mask 5 the
            // stream is packed 5, army float, packed step.
            if ((syncVarDirtyBits & 1U) != 0U) {
                if (!result) {
                    writer.WritePackedUInt32(syncVarDirtyBits);
                    result = true;
                }
                writer.Write(_armyObjectiveProgressSyncVar);
            }
            if ((syncVarDirtyBits & 2U) != 0U) {
                if (!result) {
                    writer.WritePackedUInt32(syncVarDirtyBits);
                    result = true;
                }
                writer.Write(_monsterObjectiveProgressSyncVar);
            }
            if ((syncVarDirtyBits & 4U) != 0U) {
                if (!result) {
                    writer.WritePackedUInt32(syncVarDirtyBits);
                    result = true;
                }
                writer.WritePackedUInt32((uint)_monsterObjectiveStepProgressSyncVar);
            }
            // With nothing dirty, a zero mask is still written and false is returned.
            if (!result) {
                writer.WritePackedUInt32(syncVarDirtyBits);
            }
            return result;
        }
        
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            // Initial state sets the fields directly; the hooks run later from OnStartClient.
            if (initialState)
            {
                _armyObjectiveProgressSyncVar = reader.ReadSingle();
                _monsterObjectiveProgressSyncVar = reader.ReadSingle();
                _monsterObjectiveStepProgressSyncVar = (int)reader.ReadPackedUInt32();
                return;
            }
            // Values follow the mask in bit order, and each one goes through its hook, so client
            // events fire once per changed value.
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0) {
                OnArmyObjectiveProgressSyncVarChanged(reader.ReadSingle());
            }
            if ((num & 2) != 0) {
                OnMonsterObjectiveProgressSyncVarChanged(reader.ReadSingle());
            }
            if ((num & 4) != 0) {
                OnMonsterObjectiveStepProgressSyncVarChanged((int)reader.ReadPackedUInt32());
            }
        }
        #endregion
    }
}
