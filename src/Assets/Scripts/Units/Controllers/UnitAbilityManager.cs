/*
 * Keeps the ordered list of abilities a unit owns and keeps that list matched between the server
 * and its clients. On the server, RegisterAbility creates each ability and appends its type and
 * level to a synced metadata list, and SetAbilityCount publishes the expected total. Pure clients
 * rebuild the same list by calling RegisterAbility for each metadata entry as it arrives, and they
 * fire AllAbilitiesRegistered once their local count equals the synced total. Listeners added
 * through AbilityRegisteredHandler see the abilities already registered at once and the later ones
 * as they register. Tick advances every ability and maps the fire inputs to the abilities at the
 * list indexes given by their FireType values. Spawn counts go from the server to the owning
 * client through a targeted RPC, and the lookups return null until the local list is synced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Assets.Scripts.Abilities;
using Assets.Scripts.Abilities.Simple_Attributes;
using Assets.Scripts.Networking.SyncLists;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Serialization;
using Assets.Scripts.Types;
using Assets.Scripts.Weapons.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Controllers
{
    [NetworkSettings(channel = 0, sendInterval = 1f)]
    public class UnitAbilityManager : BaseUnitController
    {
        /// <summary>
        /// Registration order defines each ability's index. That index is sent in spawn count RPCs,
        /// used as the list slot for a FireType and used to pick UI ability buttons, so server and
        /// client must add abilities in the same order.
        /// </summary>
        private readonly List<BaseAbility> _abilities = new List<BaseAbility>();

        /// <summary>
        /// Expected total number of abilities, set by the server. Zero means the total is not known
        /// yet, so DidRegisterAllAbilities stays false while it is zero.
        /// </summary>
        [SyncVar(hook = "OnAbilityCountSyncVarChanged")]
        private byte _abilityCountSyncVar;
        
        /// <summary>
        /// Holds one entry per ability the server registered, in the same order as _abilities.
        /// Clients turn each entry back into a local ability.
        /// </summary>
        private readonly AbilityMetaDataSyncList _abilitiesMetaData = new AbilityMetaDataSyncList();
        
        public List<BaseAbility> Abilities
        {
            get { return _abilities; }
        }

        public int RegisteredAbilitiesCount
        {
            get { return _abilities.Count; }
        }
        
        /// <summary>
        /// True only when at least one ability exists and the local count equals the synced total.
        /// For example, with a total of 3 and two abilities registered it is false, so every lookup
        /// below logs an error and returns null.
        /// </summary>
        public bool AreAbilitiesSynced()
        {
            return _abilities.Count > 0 && _abilities.Count == _abilityCountSyncVar;
        }

        /// <summary>
        /// On clients this event is cleared right after it fires, so it reaches only listeners that
        /// subscribed before the list completed.
        /// </summary>
        public event Action AllAbilitiesRegistered;
        
        /// <summary>
        /// Receives each newly registered ability with its index. RegisterAbility clears it once
        /// the count reaches the synced total.
        /// </summary>
        private event Action<BaseAbility, int> AbilityRegistered;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // Drops every subscriber so the destroyed component no longer holds references to
            // them.
            AllAbilitiesRegistered = null;
            AbilityRegistered = null;
        }

        protected override void OnFlaggedAsLocalPlayerUnit()
        {
            // For the local player's unit, every ability, whether already present or registered
            // later, gets its spawn count hook.
            AbilityRegisteredHandler((ability, i) => { TryRegisterSpawnAbility(ability); });
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            
            // The server or host already fills the list directly through RegisterAbility.
            // Replaying the metadata here would register each ability a second time.
            if (isServer)
            {
                return;
            }

            // The subscription is made before the replay so that entries arriving later also
            // register. The callback treats every list operation as an add at the given index.
            _abilitiesMetaData.Callback += AbilityRegisteredOnClient;

            if (_abilitiesMetaData.Count > 0)
            {
                // Entries that came with the initial state are replayed in index order, matching
                // the server's registration order.
                for (int i = 0; i < _abilitiesMetaData.Count; i++)
                {
                    AbilityRegisteredOnClient(SyncList<AbilityMetaData>.Operation.OP_ADD, i);
                }
            }
            else
            {
                // With no entries at all, completion is reported immediately.
                ReportAllAbilitiesRegistered();
            }
        }

        [Client]
        private void AbilityRegisteredOnClient(SyncList<AbilityMetaData>.Operation op, int itemIndex)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Controllers.UnitAbilityManager::AbilityRegisteredOnClient(UnityEngine.Networking.SyncList`1/Operation<Assets.Scripts.Abilities.AbilityMetaData>,System.Int32)' called on server");
                return;
            }
            
            // Ignores indexes the list does not hold. For example, index 3 when Count is 3 is
            // logged and skipped.
            if (itemIndex >= _abilitiesMetaData.Count || itemIndex < 0)
            {
                Debug.Log(string.Format("itemIndex out of range, max index: {0}, request index: {1}", _abilitiesMetaData.Count, itemIndex));
                return;
            }

            var metaData = _abilitiesMetaData.GetItem(itemIndex);
            // On a pure client this call does not append to the metadata, because that append only
            // happens when WelrenexNetworkManager.IsServer is set.
            RegisterAbility(metaData.Type, metaData.Level);
            
            // The count sync var can arrive either before or after the list entries, so the
            // completion check runs in both places.
            CheckRegisteredAllAbilities();
        }

        private void CheckRegisteredAllAbilities()
        {
            if (DidRegisterAllAbilities() == false)
            {
                return;
            }
            
            ReportAllAbilitiesRegistered();
        }

        [Client]
        private void ReportAllAbilitiesRegistered()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Controllers.UnitAbilityManager::ReportAllAbilitiesRegistered()' called on server");
                return;
            }
            
            AllAbilitiesRegistered.SafeInvoke(true);
            // Cleared after firing so that a later report does not call the same listeners again.
            AllAbilitiesRegistered = null;
        }

        private void TryRegisterSpawnAbility(BaseAbility ability)
        {
            if (ability == null)
            {
                return;
            }

            var spawnAbility = ability.GetComponentInChildren<ISpawnAbility>();
            if (spawnAbility == null)
            {
                return;
            }
            
            // Each new spawn count is fed straight back into the same ability's counter.
            spawnAbility.SpawnCountChanged += spawnCount => spawnAbility.UpdateAbilityCounter(spawnCount);
        }

        private bool DidRegisterAllAbilities()
        {
            // A total of zero means unknown, so an empty list paired with a zero total does not
            // count as complete.
            return _abilityCountSyncVar > 0 && _abilities.Count == _abilityCountSyncVar;
        }

        [Client]
        private void OnAbilityCountSyncVarChanged(byte newAbilityCount)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Controllers.UnitAbilityManager::OnAbilityCountSyncVarChanged(System.Byte)' called on server");
                return;
            }
            
            // OnDeserialize passes the new value here without storing it, so the hook has to store
            // it itself. On a host, the guard in the property setter stops this write from calling
            // the hook again.
            Network_abilityCountSyncVar = newAbilityCount;
            
            CheckRegisteredAllAbilities();
        }

        /// <summary>
        /// Calls the handler at once for every registered ability with its index. It subscribes the
        /// handler for future registrations only while the list is still incomplete. Removing the
        /// handler before adding it keeps the same delegate from being subscribed twice.
        /// </summary>
        public void AbilityRegisteredHandler(Action<BaseAbility, int> handler)
        {
            if (handler == null)
            {
                return;
            }
            
            var i = 0;
            foreach (var ability in _abilities)
            {
                handler.SafeInvoke(ability, i, true);
                i++;
            }
            
            if (DidRegisterAllAbilities())
            {
                return;
            }

            AbilityRegistered -= handler;
            AbilityRegistered += handler;
        }
        
        /// <summary>
        /// Returns the first ability of type T in registration order. With the flag set, a
        /// composite's inner abilities are searched right after the composite itself fails to
        /// match, before moving on to the next top-level ability. The result is null when the list
        /// is not synced or nothing matches.
        /// </summary>
        public T GetAbility<T>(bool searchInCompositeAbilities = false) where T : BaseAbility
        {
            if (AreAbilitiesSynced() == false)
            {
                Debug.LogErrorFormat("UnitType: {0}, Tried to get ability with type: {1} but not all abilites are synced. isBot: {2}",
                                     Owner.Type, typeof(T).FullName, Owner.IsBotPlayer);

                return null;
            }
            
            foreach (var ability in _abilities)
            {
                var desiredAbility = ability as T;
                if (desiredAbility != null)
                {
                    return desiredAbility;
                }
                
                if (searchInCompositeAbilities == false)
                {
                    continue;
                }
                
                var compositeAbility = ability as CompositeAbility;
                if (compositeAbility == null)
                {
                    continue;
                }

                foreach (var internalAbility in compositeAbility.Abilities)
                {
                    desiredAbility = internalAbility as T;
                    if (desiredAbility != null)
                    {
                        return desiredAbility;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Abilities of type None and failed instantiations are skipped before anything is
        /// recorded. This way the server metadata, the local list and the indexes stay aligned.
        /// </summary>
        public void RegisterAbility(AbilityType abilityType, int level)
        {
            if (abilityType == AbilityType.None)
            {
                return;
            }

            var ability = GameResourceSerializationManager.InstansiateAbility(abilityType);
            
            if (ability == null)
            {
                Debug.LogWarningFormat("Attempted to register null ability, unit {0} ability {1}", Owner.Type, abilityType); 
                return;
            }
            
            if (WelrenexNetworkManager.IsServer)
            {
                // Only the server records metadata. Clients receive these entries and replay them
                // through this same method.
                _abilitiesMetaData.Add(new AbilityMetaData(abilityType, level));
            }
            
            ability.Init(level);
            
            // Level-based attribute values are applied after Init.
            var simpleModifiers = ability.GetComponent<SimpleAbilityAttributes>();
            if (simpleModifiers != null)
            {
                simpleModifiers.Apply(level);
            }
            
            _abilities.Add(ability);
            // Taken after the add, so the first ability gets index 0. The byte cast wraps at 256,
            // so a 257th ability would get index 0.
            var abilityIndex = (byte) (_abilities.Count - 1);
            
            // Spawn count changes are forwarded only on the server, and only when the owning
            // controller is not a bot.
            if (isServer 
                && Owner.PlayerController != null  
                && Owner.PlayerController.ServerController != null
                && !Owner.PlayerController.ServerController.IsBot)
            {
                var spawnAbility = ability.GetComponentInChildren<ISpawnAbility>();
                
                if (spawnAbility != null)
                {
                    // The lambda captures this ability's index so that the client looks up the
                    // same slot when the RPC arrives.
                    spawnAbility.SpawnCountChanged += spawnCount =>
                        CallTargetSpawnCountChanged(Owner.PlayerController.ServerController.connectionToClient, abilityIndex, spawnCount);
                }
            }
            
            // When there is no model, TryPlaceAbilityInContainer is not called and the ability is
            // treated as not placed.
            var successfullyAttachedToContainer = Owner.VisualController.BaseUnitModel != null
                                                  && Owner.VisualController.BaseUnitModel.TryPlaceAbilityInContainer(ability, abilityIndex, Owner);

            if (successfullyAttachedToContainer == false)
            {
                // As a fallback, the ability is parented at the unit's origin with no rotation.
                ability.transform.SetParent(transform);
                ability.transform.localPosition = Vector3.zero;
                ability.transform.localRotation = Quaternion.identity;
            }

            if (Owner.VisualController.BaseUnitModel != null)
            {
                var overridedFiringPointTransform = Owner.VisualController.BaseUnitModel.GetOverridedFiringPointForAbility(ability.Type);
                if (overridedFiringPointTransform != null)
                {
                    ability.SetOverridenFiringPoint(overridedFiringPointTransform);
                }
            }

            // Listeners run after the ability has been placed and its firing point set. Once the
            // count reaches the total, they are dropped, because no further registrations are
            // expected.
            AbilityRegistered.SafeInvoke(ability, abilityIndex, true);
            if (DidRegisterAllAbilities())
            {
                AbilityRegistered = null;
            }
        }

        [TargetRpc]
        private void TargetSpawnCountChanged(NetworkConnection connection, byte abilityIndex, byte spawnCount)
        {
            // The lookup needs the list to be synced. The ability itself must implement
            // ISpawnAbility; a failed lookup and a non-spawn ability log the same error.
            var spawnAbility = GetAbilityByIndex(abilityIndex) as ISpawnAbility;

            if (spawnAbility == null)
            {
                Debug.LogErrorFormat("Received spawn count changed for non ISpawnAbility ability {0} for unit {1}!", abilityIndex, Owner.Type);
                return;
            }
            
            spawnAbility.UpdateAbilityCounter(spawnCount);
        }

        public BaseAbility GetAbilityByIndex(int abilityIndex)
        {
            if (AreAbilitiesSynced() == false)
            {
                Debug.LogErrorFormat("UnitType: {0}, Tried to get ability with index: {1} but not all abilites are synced. isBot: {2}",
                                     Owner.Type, abilityIndex, Owner.IsBotPlayer);
                return null;
            }

            // Rejects negative indexes and indexes at or beyond Count. For example, index 2 with
            // two abilities is rejected.
            if (abilityIndex < 0 || abilityIndex >= _abilities.Count)
            {
                Debug.LogErrorFormat("UnitType: {0}, Ability index is {1} but ability count is {2}",
                                     Owner.Type, abilityIndex, _abilities.Count);
                return null;
            }
            
            return _abilities[abilityIndex];
        }
        
        public BaseAbility GetAbilityByType(AbilityType abilityType)
        {
            if (AreAbilitiesSynced() == false)
            {
                Debug.LogErrorFormat("UnitType: {0}, Tried to get ability with type: {1} but not all abilites are synced. isBot: {2}",
                                     Owner.Type, abilityType, Owner.IsBotPlayer);
                return null;
            }

            // Returns the first ability with a matching type, or null if there is none.
            return _abilities.FirstOrDefault(ability => ability.Type == abilityType);
        }

        private void TryActivateAbility(PlayerInputCommandInput inputMessage, bool isFirstExecution)
        {
            // Any positive value of the AbilityInputLock modifier blocks all three fire slots for
            // this input.
            if (Owner.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.AbilityInputLock) > 0)
            {
                return;
            }
            
            TryActivateAbility(FireType.Fire1, isFirstExecution, inputMessage);
            TryActivateAbility(FireType.Fire2, isFirstExecution, inputMessage);
            TryActivateAbility(FireType.Fire3, isFirstExecution, inputMessage);
        }
        
        private void TryActivateAbility(FireType fireType, bool isFirstExecution, PlayerInputCommandInput inputMessage)
        {
            // The FireType value is used directly as the list index. A unit with two abilities
            // therefore ignores any FireType whose value is 2 or more.
            var fireInputIndex = (int) fireType;
            if (fireInputIndex < 0 || fireInputIndex >= _abilities.Count)
            {
                return;
            }
            
            var ability = _abilities[fireInputIndex];
            if (ability == null)
            {
                return;
            }
            
            var isPlayerActivating = inputMessage.IsFirePressed(fireType);
            
            // Tappable abilities are handled entirely by the tap logic and never reach the hold or
            // press logic below.
            if (TryHandleTappableAbility(isFirstExecution, inputMessage, ability, isPlayerActivating))
            {
                return;
            }

            if (!ability.IsHoldRelease && !isPlayerActivating)
            {
                // Abilities that are not hold-release get NoActivation on every input where their
                // button is up.
                ability.NoActivation(isFirstExecution);
                return;
            }

            if (ability.IsHoldRelease)
            {
                // While the button is pressed and the cooldown is ready, the ability starts
                // holding, and artillery weapons also switch the unit into artillery mode.
                // Pressing during a cooldown does nothing.
                if (isPlayerActivating)
                {
                    if (!ability.Cooldown.IsReady)
                    {
                        return;
                    }

                    ability.SetIsHolding(true, isFirstExecution, inputMessage);
                    if (ability is ArtilleryProjectileWeapon)
                    {
                        Owner.ArtilleryController.SetArtilleryMode(true);
                    }
                    return;
                }
                
                // Releasing the button without having held does nothing. Releasing after holding
                // ends the hold and then falls through to activation.
                if (!ability.IsHolding)
                {
                    return;
                }
                
                ability.SetIsHolding(false, isFirstExecution, inputMessage);
            }

            ability.TryActivate(isFirstExecution, inputMessage);
        }
        
        /// <summary>
        /// Returns true for every ITappable, which tells the caller the input was consumed. While
        /// on cooldown nothing happens. A press arms tap listening, and a later input with DidTap
        /// while armed activates the ability. The DidTap check is made before the press check.
        /// </summary>
        private static bool TryHandleTappableAbility(bool isFirstExecution, PlayerInputCommandInput inputMessage, BaseAbility ability, bool isPlayerActivating)
        {
            var tappable = ability as ITappable;
            if (tappable == null)
            {
                return false;
            }
            
            if (!ability.Cooldown.IsReady)
            {
                return true;
            }

            if (inputMessage.DidTap && tappable.IsListeningToTap)
            {
                ability.TryActivate(isFirstExecution, inputMessage);
            }
            else if (isPlayerActivating)
            {
                tappable.IsListeningToTap = true;
            }
            
            return true;
        }
        
        public void Tick(PlayerInputCommandInput input, bool isFirstExecution)
        {
            // Every ability ticks even while the unit is stunned or input is null. Only input
            // handling is skipped in those cases.
            for (var i = 0; i < _abilities.Count; i++)
            {
                _abilities[i].Tick(isFirstExecution);
            }
            
            if (Owner.StunStateHandler.IsStateActive)
            {
                return;
            }
            
            if (input != null)
            {
                TryActivateAbility(input, isFirstExecution);
            }
        }

        [Server]
        public void SetAbilityCount(int count)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Controllers.UnitAbilityManager::SetAbilityCount(System.Int32)' called on client");
                return;
            }
            
            // Written through the property so the value is marked for sending and the hook runs on
            // a host. The byte cast wraps, so 300 becomes 44.
            Network_abilityCountSyncVar = (byte) count;
        }

        [Server]
        public void MarkAllAbilitiesRegistered()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Controllers.UnitAbilityManager::MarkAllAbilitiesRegistered()' called on client");
                return;
            }
            
            // Unlike the client path, this does not clear the event after invoking it.
            AllAbilitiesRegistered.SafeInvoke(true);
        }

        [Client]
        public void SetupSpawnAbilityCounter(BaseAbility ability, int abilityIndex)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Controllers.UnitAbilityManager::SetupSpawnAbilityCounter(Assets.Scripts.Abilities.BaseAbility,System.Int32)' called on server");
                return;
            }
            
            var spawnAbility = ability as ISpawnAbility;
            if (spawnAbility != null)
            {
                // The ability index doubles as the index into the UI ability buttons, so it must
                // be within that array's range.
                spawnAbility.SetupAbilityCounter(ControlManager.instance.AbilityButtons[abilityIndex].AbilityNumberCurrent,
                                                 ControlManager.instance.AbilityButtons[abilityIndex].AbilityNumberMax);
            }
            // The counter container is shown only for spawn abilities whose maximum is not zero,
            // and hidden for all other abilities.
            ControlManager.instance.AbilityButtons[abilityIndex].AbilityNumberContainer.SetActive(spawnAbility != null && spawnAbility.MaxNumberOfObjects != 0);
        }
        private void UNetVersion()
        {
        }

        /// <summary>
        /// The setter stores the value with dirty bit 2, the same bit OnSerialize and OnDeserialize
        /// use for the count. On a host client it calls the hook first. The guard prevents
        /// recursion, because the hook writes back through this property.
        /// </summary>
        public byte Network_abilityCountSyncVar
        {
            get
            {
                return this._abilityCountSyncVar;
            }
            [param: In]
            set
            {
                byte newAbilityCount = value;
                ref byte syncRef = ref this._abilityCountSyncVar;
                if (NetworkServer.localClientActive && !base.syncVarHookGuard)
                {
                    base.syncVarHookGuard = true;
                    this.OnAbilityCountSyncVarChanged(value);
                    base.syncVarHookGuard = false;
                }
                base.SetSyncVar<byte>(newAbilityCount, ref syncRef, 2U);
            }
        }
        
        /// <summary>
        /// Routes an incoming list change message to the list on the receiving component. Nothing
        /// is applied when no client is active.
        /// </summary>
        protected static void InvokeSyncList_abilitiesMetaData(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("SyncList _abilitiesMetaData called on server.");
                return;
            }
            ((UnitAbilityManager)obj)._abilitiesMetaData.HandleMsg(reader);
        }
        
        protected static void InvokeRpcTargetSpawnCountChanged(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetSpawnCountChanged called on server.");
                return;
            }
            ((UnitAbilityManager)obj).TargetSpawnCountChanged(ClientScene.readyConnection, (byte) reader.ReadPackedUInt32(), (byte) reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Sends the spawn count only to the given connection. The index and count fields must stay
        /// in the order InvokeRpcTargetSpawnCountChanged reads them.
        /// </summary>
        public void CallTargetSpawnCountChanged(NetworkConnection connection, byte abilityIndex, byte spawnCount)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetSpawnCountChanged called on client.");
                return;
            }

            var networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)kTargetRpcTargetSpawnCountChanged);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32(abilityIndex);
            networkWriter.WritePackedUInt32(spawnCount);
            
            SendTargetRPCInternal(connection, networkWriter, 0, "TargetSpawnCountChanged");
        }

        public override float GetNetworkSendInterval() => 1f;
        

        static UnitAbilityManager()
        {
            kTargetRpcTargetSpawnCountChanged = -269567946;
            // Registers the RPC and list handlers under their ids so that incoming messages for
            // this type reach the static invokers above.
            NetworkBehaviour.RegisterRpcDelegate(typeof(UnitAbilityManager), kTargetRpcTargetSpawnCountChanged, InvokeRpcTargetSpawnCountChanged);
            kList_abilitiesMetaData = 1918822369;
            NetworkBehaviour.RegisterSyncListDelegate(typeof(UnitAbilityManager), kList_abilitiesMetaData, InvokeSyncList_abilitiesMetaData);
            NetworkCRC.RegisterBehaviour("UnitAbilityManager", 0);
        }

        private void Awake()
        {
            // Binds the list to this component under its id so that list changes are routed
            // through this behaviour.
            _abilitiesMetaData.InitializeBehaviour(this, kList_abilitiesMetaData);
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool baseWritten = base.OnSerialize(writer, forceAll);
            // A full write sends the list and then the count, with no dirty mask in front.
            if (forceAll)
            {
                Unity.GeneratedNetworkCode._WriteStructAbilityMetaDataSyncList_None(writer, this._abilitiesMetaData);
                writer.WritePackedUInt32((uint)this._abilityCountSyncVar);
                return true;
            }
            bool wroteDirtyBits = false;
            // In a delta, the mask is written once, before the first dirty field. Bit 1 covers the
            // list and bit 2 covers the count.
            if ((base.syncVarDirtyBits & 1U) != 0U)
            {
                if (!wroteDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteDirtyBits = true;
                }
                Unity.GeneratedNetworkCode._WriteStructAbilityMetaDataSyncList_None(writer, _abilitiesMetaData);
            }
            if ((base.syncVarDirtyBits & 2U) != 0U)
            {
                if (!wroteDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteDirtyBits = true;
                }
                writer.WritePackedUInt32((uint)this._abilityCountSyncVar);
            }
            // When nothing is dirty, the mask is still written so the reader always finds one.
            if (!wroteDirtyBits)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return wroteDirtyBits || baseWritten;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            // Initial state sets the count field directly without the hook. OnStartClient then
            // replays the list, and the completion check there already sees the total.
            if (initialState)
            {
                Unity.GeneratedNetworkCode._ReadStructAbilityMetaDataSyncList_None(reader, this._abilitiesMetaData);
                this._abilityCountSyncVar = (byte)reader.ReadPackedUInt32();
                return;
            }
            int dirtyBits = (int)reader.ReadPackedUInt32();
            if ((dirtyBits & 1) != 0)
            {
                Unity.GeneratedNetworkCode._ReadStructAbilityMetaDataSyncList_None(reader, this._abilitiesMetaData);
            }
            if ((dirtyBits & 2) != 0)
            {
                // Count deltas go through the hook so that the completion check runs when the
                // total arrives.
                this.OnAbilityCountSyncVarChanged((byte)reader.ReadPackedUInt32());
            }
        }

        private static int kList_abilitiesMetaData;

        private static int kTargetRpcTargetSpawnCountChanged;
    }
}
