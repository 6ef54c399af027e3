/*
 * Drives a monster unit across server and clients: it tracks its minions, its burrow state and its
 * single ultimate ability, and reacts to stepping on ground units. Awake hooks ability
 * registration, so every registered ability is checked for being the ultimate (server only) and
 * for being a burrow ability. On the server, collisions deal step damage and a shove, destruction
 * events shorten the ultimate's cooldown and may heal the monster, and the start of a burrow exit
 * is relayed to other clients by RPC. Clients toggle the unit canvas and the shock effect, and
 * listeners hear BurrowedStateChanged.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Game.Objectives;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.Units.Controllers;
using Assets.Scripts.Units.Monster;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;

[Skip]
[JsonObject(MemberSerialization.OptIn)]
public abstract class BaseMonster : BaseUnit 
{
    /// <summary>
    /// Set once, on the server, by the first registered ability flagged IsUltimate; any later
    /// ultimate is logged and ignored.
    /// </summary>
    private BaseAbility _ultimateAbility;

    #region Inspector Data

    /// <summary>
    /// Size of the push given to a stepped-on unit that survives the step damage; zero or less
    /// turns the push off.
    /// </summary>
    [SerializeField] [JsonProperty] private float _stepGroundUnitShoveForce = 50;
    [SerializeField] [Tooltip("Directives for minion AI")] private InfluenceMapDirectives _minionInfluenceDirectives;
    /// <summary>
    /// Damage dealt on the server to each steppable unit the monster collides with.
    /// </summary>
    [JsonProperty] [SerializeField] private DynamicDamageAmount _groundUnitStepDamage = new DynamicDamageAmount(UnitMetaType.Monster, 0.2f);

    #endregion

    #region Properties

    public MonsterShock Shock { get; private set; }
    public List<BaseMinion> Minions { get; private set; }

    public InfluenceMapDirectives MinionInflunceDirectives => _minionInfluenceDirectives;
    /// <summary>
    /// Set true by the burrow ability's EnterBurrow and false by its ExitBurrow, and each change is
    /// followed by BurrowedStateChanged.
    /// </summary>
    public bool IsBurrowed { get; private set; }

    #endregion

    #region Events

    /// <summary>
    /// Raised with this monster and the new burrow state; it is cleared on death and on destroy, so
    /// all subscribers are dropped.
    /// </summary>
    public event Action<BaseMonster, bool> BurrowedStateChanged;

    #endregion
    
    #region Unity

    protected override void Awake()
    {
        base.Awake();
        Shock = GetComponent<MonsterShock>();
        Minions = new List<BaseMinion>();
        // On death the capsule collider and rigidbody are removed from the monster.
        Damageable.Died += (_ =>
        {
            Destroy(GetComponent<CapsuleCollider>());
            Destroy(GetComponent<Rigidbody>());
            BurrowedStateChanged = null;
        });
        // Every ability registered with this unit passes through OnAbilityRegistered, which runs
        // the ultimate check and the burrow check.
        Abilities.AbilityRegisteredHandler(OnAbilityRegistered);
    }

    private void OnAbilityRegistered(BaseAbility ability, int abilityIndex)
    {
        TryRegisterUltimateRechargeListener(ability);
        TryListenToBurrowAbility(ability);
    }

    private void TryListenToBurrowAbility(BaseAbility ability)
    {
        var monsterBurrowAbility = ability as MonsterBurrowAbility;

        if (monsterBurrowAbility == null)
        {
            return;
        }
        
        monsterBurrowAbility.EnterBurrow += OnBurrowAbilityOnEnterBurrow;
        monsterBurrowAbility.ExitBurrow += OnBurrowAbilityOnExitBurrow;
        
        // Only the server relays the start of a burrow exit, through
        // CallRpcBurrowAbilityOnStartExitBurrow.
        if (isServer)
        {
            monsterBurrowAbility.StartExitBurrow += BurrowAbilityOnStartExitBurrow;
        }
    }

    private void TryRegisterUltimateRechargeListener(BaseAbility ability)
    {
        if (!isServer)
        {
            return;
        }
        
        if (!ability.IsUltimate)
        {
            return;
        }

        if (_ultimateAbility != null)
        {
            Debug.LogError($"Monster {name} has more than 1 ultimate!");
            return;
        }

        _ultimateAbility = ability;
        
        // From here on, every destruction event reported to EventHandler can shorten the
        // ultimate's cooldown.
        EventHandler.DestructionCaused += OnDestructionCausedCheckForUltimateRecharge;
    }

    [ClientRpc(channel = 4)]
    private void RpcBurrowAbilityOnStartExitBurrow()
    {
        // The server and the owning client return here, so only other clients start ExitBurrowMode
        // from this RPC.
        if (!gameObject || !this || !transform || IsMine || isServer)
        {
            return;
        }

        // The burrow ability is looked up in Abilities, so the call is dropped while the abilities
        // are not all synced.
        if (!Abilities.AreAbilitiesSynced())
        {
            Debug.LogErrorFormat("Tried to call RpcBurrowAbilityOnStartExitBurrow but not all abilities are synced, Name: {0}, Unit: {1}, isBot: {2}", PlayerName, Type, IsBotPlayer);
            return;
        }

        var monsterBurrowAbility = Abilities.GetAbility<MonsterBurrowAbility>(false);

        if (monsterBurrowAbility == null)
        {
            return;
        }
        
        StartCoroutine(monsterBurrowAbility.ExitBurrowMode(true));
    }

    private void OnBurrowAbilityOnExitBurrow()
    {
        // Shows the unit canvas again, which OnBurrowAbilityOnEnterBurrow may have hidden.
        if (isClient && UiController.UnitCanvas && UiController.UnitCanvas.gameObject)
        {
            UiController.UnitCanvas.gameObject.SetActive(true);
        }
        
        IsBurrowed = false;
        BurrowedStateChanged.SafeInvoke(this, false, true);
    }

    protected override void UnitDiedOnServer()
    {
        base.UnitDiedOnServer();
        
        // MinionDied is unhooked before each Kill, so it cannot remove entries from Minions while
        // this loop enumerates the list.
        foreach (var minion in Minions)
        {
            minion.Damageable.Died -= MinionDied;
            minion.Damageable.Kill(false);
        }
    }

    private void OnBurrowAbilityOnEnterBurrow()
    {
        IsBurrowed = true;
        
        if (isClient && UiController.UnitCanvas)
        {
            // The canvas is hidden when there is no local player unit or the local unit is an army
            // type; other local units keep it visible.
            if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null || PlayerControllerClient.Me.Unit.Type.IsArmyUnitType())
            {
                UiController.UnitCanvas.gameObject.SetActive(false);
            }
        }
        
        BurrowedStateChanged.SafeInvoke(this, true, true);
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        if (Shock != null)
        {
            Shock.ShockStateChanged += OnMonsterShockStateChanged;
        }
        
        // Clients that are not the server drop the collision handler, so step damage and shoving
        // run only where OnStartServer hooks Collided.
        if (!isServer)
        {
            Destroy(GetComponent<UnitCollisionHandler>());
        }
    }

    private void OnMonsterShockStateChanged(bool isShocked)
    {
        if (VisualController == null || VisualController.BaseUnitModel == null)
        {
            return;
        }

        VisualController.BaseUnitModel.SetShockEffect(isShocked);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // The monster starts rotated 90 degrees about the Y axis.
        transform.rotation = Quaternion.Euler(new Vector3(0, 90, 0));
        
        var collisionHandler = GetComponent<UnitCollisionHandler>();
        
        if (collisionHandler == null)
        {
            // The handler is added when the object has none, so Collided can always be subscribed.
            collisionHandler = gameObject.AddComponent<UnitCollisionHandler>();
        }
        
        collisionHandler.Collided += MonsterColliderOnCollided;
        EventHandler.DestructionCaused += OnDestructionCausedOnServer;
    }

    private void OnDestructionCausedCheckForUltimateRecharge(BaseAbility baseAbility, Damageable damageable)
    {
        // Destruction caused by the ultimate itself does not recharge it.
        if (baseAbility == _ultimateAbility)
        {
            return;
        }

        // Destroying something that has a BaseUnit takes 1 off CurrentCooldown, and anything else
        // takes 0.2; one unit and three non-unit objects take 1 + 0.6 = 1.6 off.
        var value = default(float);
        
        if (damageable.BaseUnit != null)
        {
            value = 1f;
        }
        else
        {
            value = .2f;
        }

        _ultimateAbility.Cooldown.CurrentCooldown -= value;
    }

    private void BurrowAbilityOnStartExitBurrow()
    {
        CallRpcBurrowAbilityOnStartExitBurrow();
    }

    private void MonsterColliderOnCollided(Collider other)
    {
        // The Damageable is searched on the collided object's transform and its children.
        var damageable = other.transform.GetComponentInChildren<Damageable>();

        if (damageable == null)
        {
            return;
        }
        
        var otherUnit = damageable.BaseUnit;
        
        if (otherUnit == null || !otherUnit.Type.CanBeSteppedOnByMonster())
        {
            return;
        }
        
        // Do normal attack
        DamageManager.ApplyDamage(null, this, damageable, _groundUnitStepDamage.CalculatedDamage);
        
        // There is no shove when the force is turned off or the step damage killed the unit.
        if (_stepGroundUnitShoveForce <= 0 || !damageable.IsAlive)
        {
            return;
        }
        
        // The push points away from the monster along the line between the two positions and is
        // scaled by _stepGroundUnitShoveForce.
        var between = damageable.transform.position - transform.position;
        
        damageable.BaseUnit.MovementController.PushUnit(between.normalized.ToVector2() * _stepGroundUnitShoveForce);
    }

    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        // The view area sits ahead of the monster in the input's movement direction, scaled by
        // CameraFollowDistanceMultiplier and offset by OriginalCameraFollowDelta.
        return transform.position + input.MovementDirection * CameraController.CameraFollowDistanceMultiplier + CameraController.OriginalCameraFollowDelta;
    }

    protected override void OnInternalDestroy()
    {
        base.OnInternalDestroy();
        BurrowedStateChanged = null;
        
        if (Shock != null)
        {
            Shock.ShockStateChanged -= OnMonsterShockStateChanged;
        }
    }

    #endregion

    /// <summary>
    /// Null minions are ignored; each added minion removes itself from Minions through MinionDied
    /// when it dies.
    /// </summary>
    public void MinionCreated(BaseMinion minion)
    {
        if (minion == null)
        {
            return;
        }
        
        Minions.Add(minion);
        minion.Damageable.Died += MinionDied;
    }

    private void MinionDied(Damageable minionDamageable)
    {
        // Takes the BaseMinion from the dying object, so the instance added in MinionCreated is
        // removed.
        Minions.Remove(minionDamageable.GetComponent<BaseMinion>());
    }

    protected override void OnStartClientWithLocalPlayerControllerAssigned()
    {
        base.OnStartClientWithLocalPlayerControllerAssigned();
        // Static event, so listeners hear every monster that starts on this client once the local
        // player controller is assigned.
        MonsterJoinedClient.SafeInvoke(this, true);
    }
    public static event Action<BaseMonster> MonsterJoinedClient;

    [Server]
    private void OnDestructionCausedOnServer(BaseAbility baseAbility, Damageable damageable)
    {
        TryStealLifeFromUnit(damageable);
    }

    [Server]
    private void TryStealLifeFromUnit(Damageable targetDamageable)
    {
        // Life is stolen only for army-type units, and only while the monster objective is a
        // DestroyCityGameObjective.
        if (targetDamageable.BaseUnit == null || !targetDamageable.BaseUnit.Type.IsArmyUnitType() ||
            !(GameObjectiveManager.MonsterObjective is DestroyCityGameObjective))
        {
            return;
        }

        // Heals by the configured percentage for each qualifying kill, through HealRelative.
        Damageable.HealRelative(GlobalConfigManager.instance.LifeStealPercentagePerUnitKill);
    }

    public void CallRpcBurrowAbilityOnStartExitBurrow()
    {
        // Sending works only on an active server; anywhere else the call is logged and dropped.
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcBurrowAbilityOnStartExitBurrow called on client.");
            return;
        }
        // The message carries two short header values, the packed RPC key and this object's netId,
        // and it goes out on channel 4, the same channel the ClientRpc attribute names.
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcBurrowAbilityOnStartExitBurrow);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 4, "RpcBurrowAbilityOnStartExitBurrow");
    }

    /// <summary>
    /// Receiving side: the handler registered for the RPC key casts the target back to BaseMonster
    /// and runs the RPC body, but only on an active client.
    /// </summary>
    protected static void InvokeRpcRpcBurrowAbilityOnStartExitBurrow(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcBurrowAbilityOnStartExitBurrow called on server.");
            return;
        }
        ((BaseMonster)obj).RpcBurrowAbilityOnStartExitBurrow();
    }

    /// <summary>
    /// Registers the invoke handler under the RPC key for BaseMonster, the same key the send method
    /// writes, so incoming messages reach that handler.
    /// </summary>
    static BaseMonster()
    {
        kRpcRpcBurrowAbilityOnStartExitBurrow = -1493031579;
        NetworkBehaviour.RegisterRpcDelegate(typeof(BaseMonster), kRpcRpcBurrowAbilityOnStartExitBurrow, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcBurrowAbilityOnStartExitBurrow));
        NetworkCRC.RegisterBehaviour("BaseMonster", 0);
    }

    private static int kRpcRpcBurrowAbilityOnStartExitBurrow;
}
