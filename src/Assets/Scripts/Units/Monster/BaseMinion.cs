/*
 * Implements a minion unit that belongs to a parent monster. On the server, SetParent records the
 * parent and replicates its network id, and server start registers the type's dynamic abilities
 * before marking registration complete. Pure clients remove the behaviour tree, and once synced
 * they look up the parent by id asynchronously. They then notify the parent and, if it is
 * burrowed, hide the minion through its burrow ability. The pending lookup is stopped on destroy,
 * and the server removes the minion 10 seconds after death.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Networking.Meta.Objects;
using Beebyte.Obfuscator;
using BehaviorDesigner.Runtime;
using CobraNewtonsoft.Json;
using Pathfinding;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Monster
{
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    [RequireComponent(typeof(Seeker))]
    public abstract class BaseMinion : BaseUnit
    {
        public Seeker Seeker { get; private set; }
        public BaseMonster ParentMonster { get; private set; }

        [SyncVar]
        private NetworkInstanceId _ownerIdSyncVar;

        private Coroutine _findLocalObjectCoroutine;

        public void SetParent(BaseMonster parent)
        {
            ParentMonster = parent;
            // The parent's network id is replicated so that clients can find the parent object in
            // OnSynced.
            _ownerIdSyncVar = parent.netId;
        }
        
        #region Event handling

        public override void OnStartServer()
        {
            base.OnStartServer();

            Seeker = GetComponent<Seeker>();

            var meta = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(Type);
            foreach (var m in meta)
                Abilities.RegisterAbility(m.Id, 1);

            // The ability count is set to the number actually registered before the registration
            // is marked complete.
            Abilities.SetAbilityCount(Abilities.Abilities.Count);
            Abilities.MarkAllAbilitiesRegistered();
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // A host keeps its behaviour tree, because it is also the server; pure clients destroy
            // theirs, so the AI runs only on the server.
            if (isServer) 
                return;
            
            Destroy(GetComponent<BehaviorTree>());
        }

        [Client]
        public override void OnSynced()
        {
            // The coroutine handle is kept so that OnInternalDestroy can stop a lookup that is
            // still pending.
            _findLocalObjectCoroutine = NetworkUtil.FindLocalClientObject(_ownerIdSyncVar, FoundParentMonsterOnRemoteCreationCallback);
        }

        private void FoundParentMonsterOnRemoteCreationCallback(GameObject parent)
        {
            _findLocalObjectCoroutine = null;
            var parentMonster = parent.GetComponent<BaseMonster>();
            // The id may resolve to an object that has no BaseMonster component, in which case the
            // error is logged and the parent is not notified.
            if (parentMonster == null)
            {
                Debug.LogError("Can't find minion parent ID: " + _ownerIdSyncVar.Value, gameObject);
                return;
            }
            
            // Tell monster a minion was spawned
            parentMonster.MinionCreated(this);

            // if the monster is currently burrowed, set visibility of this minion to
            // false until parent monster revealed.
            if (parentMonster.IsBurrowed)
            {
                var burrowAbility = Abilities.GetAbility<MonsterBurrowAbility>(false);
                burrowAbility.ForceActivate(true);
            }
        }

        protected override void UnitDiedOnServer()
        {
            base.UnitDiedOnServer();
            
            // The object is destroyed 10 seconds after death rather than at once.
            Destroy(gameObject, 10);
        }

        protected override void OnInternalDestroy()
        {
            base.OnInternalDestroy();

            // Stopping the lookup keeps the callback from running on a minion that has already
            // been destroyed.
            if (_findLocalObjectCoroutine != null)
            {
                NetworkUtil.StopFindLocalClientObject(_findLocalObjectCoroutine);
                _findLocalObjectCoroutine = null;
            }
        }
        
        #endregion
    }
}
