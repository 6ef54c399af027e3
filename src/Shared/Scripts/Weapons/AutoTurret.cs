/*
 * Networked turret spawnable that the server points at enemies, firing its equipped ability at
 * them. The server's SearchForMonster coroutine picks and drops targets and publishes the chosen
 * one's net id through a SyncVar; clients resolve that id to a local Damageable in its hook.
 * FixedUpdate on both sides ticks the weapon, faces the model at the current target and tries to
 * fire, or spins idly on clients. The owner's net id is synced the same way, so clients give the
 * weapon the owner the server set in InternalInit. On server-side death the turret plays an
 * explosion and is network-destroyed.
 */
using Assets.Scripts.Abilities;
using Beebyte.Obfuscator;
using Cobra.Interaction;
using CobraNewtonsoft.Json;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    [RequireComponent(typeof(Damageable))]
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    public class AutoTurret : BaseSpawnable
    {
        private const int TargetSearchLayerMask = 16777472;
        private const int LineOfSightLayerMask = 587858176;

        [SerializeField]
        [Tooltip("Model to rotate (firing point should be on the model!)")]
        private Transform _model;

        [SerializeField]
        private BaseAbility _equippedWeapon;

        [SerializeField]
        [JsonProperty]
        [Tooltip("Should we check for line of sight for targets")]
        private bool _checkLineOfSight = true;

        [SerializeField]
        [JsonProperty]
        [Tooltip("How far away should the turret begin firing at monsters")]
        private float _detectionRadius;

        [SerializeField]
        [JsonProperty]
        [Tooltip("How much time should the turret check if the target monster exited the disntace or found new monster to attack")]
        private float _searchDelay = 0.1f;

        [Tooltip("Visual only - rotater component to start when firing. Optional")]
        [SerializeField]
        Rotator _barrelFireRotator;

        /// <summary>
        /// Zero means no target. Only the server coroutine writes it; the hook resolves it on
        /// clients.
        /// </summary>
        [SyncVar(hook = "OnTargettedMonsterNetIdSyncVarChanged")]
        private uint _targettedMonsterNetIdSyncVar; // Server -> Client

        [SyncVar(hook = "OnOwningUnitNetIdSyncVarChanged")]
        private uint _owningUnitNetIdSyncVar;

        [SerializeField]
        [JsonProperty]
        [Tooltip("Visual only - the degrees per second to rotate the turret when it's idle")]
        private float _idleRotationSpeed = 30f;

        /// <summary>
        /// Fixed buffer: at most five colliders are examined per search, and any others in range
        /// are ignored that cycle.
        /// </summary>
        private readonly Collider[] _foundArmyEnemies = new Collider[5];

        private Damageable _currentTarget;
        private Coroutine _findLocalObjectCoroutine;
        private ArtilleryProjectileWeapon _artilleryProjectileWeapon;

        /// <summary>
        /// Hooks do not run for the initial state a client receives, so both are called here to
        /// apply values set before this client joined.
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();

            OnTargettedMonsterNetIdSyncVarChanged(_targettedMonsterNetIdSyncVar);
            OnOwningUnitNetIdSyncVarChanged(_owningUnitNetIdSyncVar);
        }

        private void OnOwningUnitNetIdSyncVarChanged(uint newOwningUnitNetId)
        {
            // A hooked SyncVar is not assigned for the hook, so it stores the value itself.
            _owningUnitNetIdSyncVar = newOwningUnitNetId;
            if (_owningUnitNetIdSyncVar == 0)
            {
                return;
            }

            // The lookup runs as a coroutine; its handle is kept so OnDestroy can stop it.
            _findLocalObjectCoroutine = NetworkUtil.FindLocalClientObject(new NetworkInstanceId(newOwningUnitNetId), OwnerUnitFoundCallback, 3, 0.5f);
        }

        [Client]
        private void OwnerUnitFoundCallback(GameObject ownerGameobject)
        {
            _findLocalObjectCoroutine = null;
            if (ownerGameobject == null)
            {
                Debug.LogWarningFormat("Got invalid owner {0} for auto turret!", _owningUnitNetIdSyncVar);
                return;
            }
            var owningBaseUnit = ownerGameobject.GetComponent<BaseUnit>();

            // Gives the client's weapon the same owner the server assigned in InternalInit.
            _equippedWeapon.OverrideOwner(owningBaseUnit, true);
        }

        private void OnTargettedMonsterNetIdSyncVarChanged(uint newTargetMonsterNetId)
        {
            _targettedMonsterNetIdSyncVar = newTargetMonsterNetId;
            if (_targettedMonsterNetIdSyncVar == 0)
            {
                _currentTarget = null;
            }
            else
            {
                GameObject targettedMonsterGameobject = ClientScene.FindLocalObject(new NetworkInstanceId(_targettedMonsterNetIdSyncVar));

                // A missing object only logs; _currentTarget keeps its previous value.
                if (targettedMonsterGameobject == null)
                {
                    Debug.LogErrorFormat("OnTargettedMonsterNetIdSyncVarChanged called, but no local object found, NetID: {0}", newTargetMonsterNetId);
                }
                else
                {
                    _currentTarget = targettedMonsterGameobject.GetComponent<Damageable>();
                    if (_currentTarget == null)
                    {
                        Debug.LogErrorFormat("OnTargettedMonsterNetIdSyncVarChanged called, local object was found, but no BaseUnit component is attached, NetID: {0}", newTargetMonsterNetId);
                    }
                }
            }

            // Barrel spin follows whether a target is currently resolved.
            if (_barrelFireRotator != null)
            {
                _barrelFireRotator.enabled = _currentTarget != null;
            }
        }

        private void Start()
        {
            // Null for non-artillery weapons, which skips the crosshair step in FixedUpdate.
            _artilleryProjectileWeapon = _equippedWeapon.GetComponent<ArtilleryProjectileWeapon>();
        }

        /// <summary>
        /// Runs on server and clients; server targets come from SearchForMonster, client targets
        /// from the SyncVar hook.
        /// </summary>
        private void FixedUpdate()
        {
            _equippedWeapon.Tick(true);

            if (_currentTarget == null)
            {
                if (isClient)
                {
                    // Inside FixedUpdate Time.deltaTime is the fixed step, so at 30 degrees per
                    // second and a 0.02 s step the model turns 0.6 degrees per tick.
                    _model.Rotate(0, _idleRotationSpeed * Time.deltaTime, 0);
                }
                return;
            }

            // Aims from the turret root, not the firing point, including any height difference.
            _model.forward = (_currentTarget.transform.position - transform.position).normalized;

            if (_artilleryProjectileWeapon != null)
            {
                // Artillery aims at its crosshair, so the crosshair is moved onto the target.
                _artilleryProjectileWeapon.ArtilleryCrosshair.transform.position = _currentTarget.transform.position;
            }

            // Called every physics step while a target exists.
            _equippedWeapon.TryActivate(true, null);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Clean up any running local client object finds
            if (_findLocalObjectCoroutine != null)
            {
                // Stops any owner lookup still pending for this turret.
                NetworkUtil.StopFindLocalClientObject(_findLocalObjectCoroutine);
                _findLocalObjectCoroutine = null;
            }
        }

        /// <summary>
        /// Server-side setup at spawn; setting the SyncVar lets clients learn the owner and repeat
        /// the OverrideOwner call.
        /// </summary>
        [Server]
        protected override void InternalInit(BaseUnit owner, BaseAbility ability)
        {
            _equippedWeapon.OverrideOwner(owner, true);
            _owningUnitNetIdSyncVar = owner.netId.Value;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();

            // Listens to the turret's own Damageable, which RequireComponent guarantees is
            // present.
            Damageable.Died += OnDiedOnServer;

            StartCoroutine(SearchForMonster());
        }

        [Server]
        private void OnDiedOnServer(Damageable damageable)
        {
            if (EffectManager.Instance != null)
            {
                // With no owner, a default NetworkInstanceId is passed.
                EffectManager.Instance.PlayEffectOnClients(EffectType.Explosion_Effect_On_Owner_Unit, transform.position, 1.0f, 0, Owner ? Owner.netId : new NetworkInstanceId());
            }
            // Removes the turret on every client as well as on the server.
            NetworkServer.Destroy(gameObject);
        }

        [Server]
        private IEnumerator SearchForMonster()
        {
            while (true)
            {
                yield return new WaitForSeconds(_searchDelay);

                //if has target, check if still in radius
                if (_currentTarget != null)
                {
                    // The target is kept while alive, within _detectionRadius and visible. This
                    // recheck always tests line of sight, while the search below honours
                    // _checkLineOfSight.
                    if (_currentTarget.IsAlive)
                    {
                        float distance = Vector3.Distance(transform.position, _currentTarget.transform.position);
                        if (distance <= _detectionRadius && HasLineOfSight(_currentTarget.transform))
                            continue;
                    }

                    // Clearing the SyncVar makes clients drop the target too.
                    _targettedMonsterNetIdSyncVar = 0;
                    _currentTarget = null;
                }

                // If we don't have a target we need to search for new ones in range + in line of sight
                int cnt = Physics.OverlapSphereNonAlloc(transform.position, _detectionRadius, _foundArmyEnemies, TargetSearchLayerMask);

                if (cnt == 0)
                {
                    continue;
                }

                // Takes the first collider in overlap order that passes the checks, not the
                // nearest.
                for (int i = 0; i < cnt; i++)
                {
                    Collider foundEnemy = _foundArmyEnemies[i];

                    // Cast a ray from turret pos to the found monster, if we hit it then we have line of sight
                    if (_checkLineOfSight && !HasLineOfSight(foundEnemy.transform))
                        continue;

                    _currentTarget = _foundArmyEnemies[i].GetComponent<Damageable>();

                    if (_currentTarget == null)
                    {
                        Debug.LogWarningFormat("Target: {0} has no Damageable component", _foundArmyEnemies[i].name);
                        continue;
                    }

                    NetworkIdentity targetIdentity = _currentTarget.GetComponent<NetworkIdentity>();
                    if (targetIdentity == null)
                    {
                        Debug.LogWarningFormat("Target: {0} has no NetworkIdentity component", _foundArmyEnemies[i].name);
                        continue;
                    }

                    // Publishing the net id lets clients resolve the same target through the hook.
                    _targettedMonsterNetIdSyncVar = targetIdentity.netId.Value;

                    //stop after found first hit
                    break;
                }
            }
        }

        [Server]
        private bool HasLineOfSight(Transform target)
        {
            RaycastHit hit;
            if (Physics.Raycast(transform.position, (target.position + Vector3.up - transform.position).normalized, out hit, _detectionRadius, LineOfSightLayerMask) && hit.transform == target)
                return true;
            return false;
        }
    }
}
