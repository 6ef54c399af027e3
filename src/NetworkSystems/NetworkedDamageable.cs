/*
 * Mirrors a Damageable's maximum and current health from the server to clients through two synced
 * values. On server start both values are seeded from the Damageable and, depending on the two
 * inspector flags, kept current from its change events. The setter properties mark values dirty,
 * and OnSerialize writes them out. On a client, OnDeserialize reads the values back and the hook
 * methods push them into the local Damageable; a client joining a running game applies the initial
 * values once in OnStartClient. The hooks return early on the server itself, so the server's
 * Damageable stays the source of the values.
 */
using Assets.Scripts.StateMachine;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(Damageable))]
[NetworkSettings(channel = 5, sendInterval = 0.4f)]
public class NetworkedDamageable : NetworkBehaviour
{
    #region Sync Vars

    [SyncVar(hook = "OnMaxHealthSyncVarChanged")]
    float _maxHealthSyncVar;

    [SyncVar(hook = "OnHealthSyncVarChanged")]
    float _currentHealthSyncVar;
    
    #endregion

    Damageable _damageable;

    #region Inspector Fields
    
    [Tooltip("Should we sync max health changes to clients")]
    [SerializeField]
    bool _syncMaxHealthChange = true;

    [SerializeField]
    [Tooltip("Should we sync current health changes to clients")]
    bool _syncCurrentHealthChange = true;
    
    #endregion

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Max health is seeded from StartingLife and current health from CurrentLife before any
        // event is subscribed, so clients get both in the initial state even when syncing of
        // changes is off.
        Network_maxHealthSyncVar=_damageable.StartingLife;
        Network_currentHealthSyncVar    = _damageable.CurrentLife;

        if(_syncMaxHealthChange)
        {
            _damageable.MaxHealthChanged += DamageableOnMaxHealthChanged;
        }

        if(_syncCurrentHealthChange)
        {
            _damageable.HealthChanged += DamageableOnHealthChanged;
        }
    }

    [Server]
    void DamageableOnHealthChanged(Damageable damageable, float deltaHealth)
    {
        if(!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void NetworkedDamageable::DamageableOnHealthChanged(Damageable,System.Single)' called on client");
            return;
        }

        // Reads CurrentLife instead of applying deltaHealth, so the synced value is always an
        // absolute health.
        Network_currentHealthSyncVar= damageable.CurrentLife;
    }

    [Server]
    void DamageableOnMaxHealthChanged(Damageable damageable, float newMaxHealthAmount)
    {
        if(!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void NetworkedDamageable::DamageableOnMaxHealthChanged(Damageable,System.Single)' called on client");
            return;
        }

        Network_maxHealthSyncVar = newMaxHealthAmount;
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        InitClientSync();
    }

    void InitClientSync()
    {
        if(isServer)
        {
            return;
        }
        
        // Initial state only fills the fields without calling hooks, so this applies them to the
        // Damageable, but only while the game state is running.
        if(!CobraStateMachine.Instance.GameState.IsRunningState())
        {
            return;
        }
        
        if(_syncMaxHealthChange)
        {
            OnMaxHealthSyncVarChanged(_maxHealthSyncVar);
        }

        if(_syncCurrentHealthChange)
        {
            OnHealthSyncVarChanged(_currentHealthSyncVar);
        }
    }

    [Client]
    void OnHealthSyncVarChanged(float newHealth)
    {
        if(!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void NetworkedDamageable::OnHealthSyncVarChanged(System.Single)' called on server");
            return;
        }

        // On a host the client side returns here, leaving the server's own Damageable untouched.
        if(isServer)
        {
            return;
        }

        // Keeps the field equal to the value just applied to the Damageable.
        Network_currentHealthSyncVar = newHealth;
        _damageable.SetHealth(newHealth);
    }

    [Client]
    void OnMaxHealthSyncVarChanged(float newMaxHealth)
    {
        if(!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void NetworkedDamageable::OnMaxHealthSyncVarChanged(System.Single)' called on server");
            return;
        }

        if(isServer)
        {
            return;
        }

        Network_maxHealthSyncVar = newMaxHealth;
        
        _damageable.ChangeMaxLife(newMaxHealth);
    }

    void Awake()
    {
        _damageable = GetComponent<Damageable>();
    }

    void UNetVersion(){}

    public float Network_maxHealthSyncVar
    {
        get
        {
            return _maxHealthSyncVar;
        }
        set
        {
            // On a host the hook is invoked directly because the local client gets no deserialized
            // update; syncVarHookGuard keeps the hook from re-entering when it sets this property
            // itself.
            if(NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnMaxHealthSyncVarChanged(value);
                syncVarHookGuard = false;
            }

            // Dirty bit 1 belongs to max health and bit 2 to current health; OnSerialize and
            // OnDeserialize test the same bits.
            SetSyncVar(value, ref _maxHealthSyncVar, 1u);
        }
    }

    public float Network_currentHealthSyncVar
    {
        get
        {
            return _currentHealthSyncVar;
        }
        set
        {
            if(NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnHealthSyncVarChanged(value);
                syncVarHookGuard = false;
            }

            SetSyncVar(value, ref _currentHealthSyncVar, 2u);
        }
    }

    public override int GetNetworkChannel()
    {
        // These match the NetworkSettings attribute: channel 5 and a send interval of 0.4 seconds.
        return 5;
    }

    public override float GetNetworkSendInterval()
    {
        return 0.4f;
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // Full state writes both floats with no mask, matching the initialState branch of
        // OnDeserialize.
        if(forceAll)
        {
            writer.Write(_maxHealthSyncVar);
            writer.Write(_currentHealthSyncVar);
            return true;
        }

        // Delta format is the packed dirty mask once, then max health if bit 1 is set and current
        // health if bit 2 is set; for example, mask 3 writes mask, max, current.
        bool wroteDirtyBits = false;
        if((syncVarDirtyBits & 1u) != 0u)
        {
            if(!wroteDirtyBits)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteDirtyBits = true;
            }
            writer.Write(_maxHealthSyncVar);
        }

        if((syncVarDirtyBits & 2u) != 0u)
        {
            if(!wroteDirtyBits)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteDirtyBits = true;
            }
            writer.Write(_currentHealthSyncVar);
        }

        // With nothing dirty the mask is still written and false is returned.
        if(!wroteDirtyBits)
        {
            writer.WritePackedUInt32(syncVarDirtyBits);
        }

        return wroteDirtyBits;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if(initialState)
        {
            _maxHealthSyncVar     = reader.ReadSingle();
            _currentHealthSyncVar = reader.ReadSingle();
            return;
        }

        // Reads the mask and then each float in the order it was written, routing values through
        // the hooks so the Damageable is updated.
        uint dirtyBits = reader.ReadPackedUInt32();
        if((dirtyBits & 1u) != 0u)
        {
            OnMaxHealthSyncVarChanged(reader.ReadSingle());
        }

        if((dirtyBits & 2u) != 0u)
        {
            OnHealthSyncVarChanged(reader.ReadSingle());
        }
    }
}
