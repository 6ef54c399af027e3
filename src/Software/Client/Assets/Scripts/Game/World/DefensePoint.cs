/*
 * Drives a networked building that must be defended. The server watches its Damageable for death,
 * raises events and tells every client through an RPC. Clients play hit particles and step an
 * Animator through destruction triggers as life drops. OnStartServer makes the point invulnerable
 * in Arcade mode. OnStartClient subscribes to damage, objective completion and local unit spawns,
 * unless the building is already dead. Damage between 0 and 1 life maps to the earlier triggers,
 * while death, a completed objective or a late join uses the last one.
 */
using System;
using System.Collections;
using Assets.Scripts.Game.Objectives;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Types;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(Damageable))]
[RequireComponent(typeof(NetworkedDamageable))]
[RequireComponent(typeof(Building))]
public class DefensePoint : NetworkBehaviour
{
    [Tooltip("The color for the defense point's world indicator when the player is a monster")]
    [SerializeField]
    private Color _worldIndicatorColorAsMonster = Color.red;

    [Tooltip("The renderer for the defense point's world indicator")]
    [SerializeField]
    private Renderer[] _worldIndicatorRenderers;

    [SerializeField]
    [Tooltip("The color for the defense point's world indicator when the player is not a monster")]
    private Color _worldIndicatorColorAsArmy = Color.red;

    [Tooltip("The delay before starting the slow motion time scale on defense point destruction")]
    [SerializeField]
    private float _slowMotionDelay = 0.5f;

    [SerializeField]
    [Tooltip("The animator component used for destruction animations")]
    private Animator _animator;

    [SerializeField]
    [Tooltip("The particle system used for hit effect")]
    private ParticleSystem _hitParticleSystem;

    [SerializeField]
    [Tooltip("For how long after a defense point was destroyed, should we send players to spectate the defense point")]
    private float _destroySpectateDuration;

    [Tooltip("The particle system that should play when an army unit teleports in")]
    [SerializeField]
    private ParticleSystem _teleportInParticleSystem;

    [SerializeField]
    private PlayerNetworkViewArea _networkViewArea;

    /// <summary>
    /// Ordered from lightest to full destruction. Damage picks one of the earlier entries by
    /// remaining life, and the last entry is the final destroyed state.
    /// </summary>
    private readonly string[] DEFENSE_POINT_ANIMATION_TRIGGERS = new string[]
    {
        "Destruction0",
        "Destruction1",
        "Destruction2",
        "Destruction3",
        "Destruction4",
    };

    /// <summary>
    /// Static, so a listener hears when any defense point dies on the server. The static
    /// constructor clears it on every active scene change.
    /// </summary>
    public static event Action ServerDestroyed;
    public event Action Destroyed;

    /// <summary>
    /// Set on each client, including the host, inside the destroy RPC before Destroyed is raised
    /// there.
    /// </summary>
    public static Vector3 LastDefensePointDestroyedPosition;

    private Building _building;
    /// <summary>
    /// Holds the last trigger sent to the Animator, so repeated damage at the same stage does not
    /// fire it again.
    /// </summary>
    private string _currentAnimationTrigger;
    private static Coroutine _handleDefensePointDestructionCoroutine;

    public Building Building
    {
        get { return _building; }
    }

    public Damageable Damageable
    {
        get { return _building != null ? _building.Damageable : null; }
    }

    public float DestroySpectateDuration
    {
        get { return _destroySpectateDuration; }
    }

    public PlayerNetworkViewArea NetworkViewArea
    {
        get { return _networkViewArea; }
    }

    static DefensePoint()
    {
        // Drops every static ServerDestroyed subscriber whenever the active scene changes, so
        // handlers from a previous scene are no longer called.
        global::UnityEngine.SceneManagement.SceneManager.activeSceneChanged += delegate { DefensePoint.ServerDestroyed = null; };
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Arcade mode makes the building invulnerable, and every other game mode leaves it
        // damageable.
        _building.Damageable.SetInvulnerability(SegmentManager.CurrentSegmentData.GameModeType == GameModeType.Arcade);
        // The building's death is the only server path into the destruction sequence.
        _building.Damageable.Died += OnServerBuildingDestroyed;
    }

    [Server]
    private void OnServerBuildingDestroyed(Damageable building)
    {
        // Returns with a warning when no server is active, so this handler does nothing on a pure
        // client.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void DefensePoint::OnServerBuildingDestroyed(Damageable)' called on client");
            return;
        }
        // Skips all events and the RPC when the game is not running or no monster is alive, so a
        // point destroyed during teardown is not treated as a loss.
        if (CobraStateMachine.Instance.GameState != GameStateType.Running || MonsterSpawnManager.Instance.CountAliveMonsters() == 0)
        {
            // When the service quits to the main menu, the defense points are destroyed,
            // in these cases, we want to leave here immediately
            return;
        }

        // The static event fires first, then this instance's event, then the RPC. On a host the
        // RPC body skips Destroyed because it was already raised here.
        ServerDestroyed.SafeInvoke(true);

        Destroyed.SafeInvoke(true);

        RpcDestroyDefensePoint();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        // A client joining after the point died jumps straight to the final destroyed state and
        // registers none of the handlers below.
        if (!_building.Damageable.IsAlive)
        {
            SetAnimatorTrigger(DEFENSE_POINT_ANIMATION_TRIGGERS[DEFENSE_POINT_ANIMATION_TRIGGERS.Length - 1]);
            return;
        }

        GameObjectiveNetworkSyncronizer.Instance.OnObjectiveCompletedClient += OnObjectiveCompletedClient;

        _building.Damageable.Damaged += OnClientBuildingDamaged;
        PlayerControllerClient.LocalUnitSpawned += OnUnitSpawned;
    }

    private void OnObjectiveCompletedClient(int currentStep)
    {
        DestroyCityGameObjective destroyCityObjective = GameObjectiveManager.MonsterObjective as DestroyCityGameObjective;

        if (destroyCityObjective == null)
        {
            return;
        }

        // Only the final step of a DestroyCity objective shows the fully destroyed state. Earlier
        // steps and other objective types leave the animation alone.
        if (currentStep < destroyCityObjective.MaxSteps)
        {
            return;
        }

        SetAnimatorTrigger(DEFENSE_POINT_ANIMATION_TRIGGERS[DEFENSE_POINT_ANIMATION_TRIGGERS.Length - 1]);
    }

    private void OnUnitSpawnAnimatedOnClient(BaseUnit baseUnit)
    {
        if (baseUnit.Type.IsArmyUnitType() == false)
        {
            return;
        }

        TryActivateTeleportInEffect();
    }

    [ClientRpc(channel = 4)]
    private void RpcDestroyDefensePoint()
    {
        // Stored first, so Destroyed listeners on this client can already read the position.
        LastDefensePointDestroyedPosition = this._building.transform.position;
        
        if (!isServer) // Don't call for the server again
        {
            Destroyed.SafeInvoke(true);
        }
        
        // The final trigger waits _slowMotionDelay seconds, 0.5 by default, in a coroutine on this
        // object.
        StartCoroutine(SetDelayedAnimationTrigger(DEFENSE_POINT_ANIMATION_TRIGGERS[DEFENSE_POINT_ANIMATION_TRIGGERS.Length - 1], _slowMotionDelay));
    }

    [Client]
    private void OnClientBuildingDamaged(Damageable buildingDamageable)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void DefensePoint::OnClientBuildingDamaged(Damageable)' called on server");
            return;
        }
        // Trigger hit effect
        _hitParticleSystem.Play();

        // Calculate animation index
        int targetStateIndex = Mathf.CeilToInt((1 - buildingDamageable.LifeRatio) * (DEFENSE_POINT_ANIMATION_TRIGGERS.Length - 1)) - 1;
        // With five triggers the index is ceil((1 - LifeRatio) * 4) - 1. Life 0.9 gives ceil(0.4)
        // - 1 = 0, life 0.6 gives ceil(1.6) - 1 = 1, and life 0 gives 3. Full life gives -1, which
        // returns here without a trigger.
        if (targetStateIndex >= DEFENSE_POINT_ANIMATION_TRIGGERS.Length || targetStateIndex < 0)
        {
            // No animations yet for start or 100%
            return;
        }

        string targetTrigger = DEFENSE_POINT_ANIMATION_TRIGGERS[targetStateIndex];
        if (string.IsNullOrEmpty(targetTrigger))
        {
            Debug.LogErrorFormat("DefensePoint targetTrigger is Null and targetStateIndex is: {0}", targetStateIndex);
            return;
        }

        // Same stage as the last trigger sent, so the Animator is not triggered again.
        if (targetTrigger == this._currentAnimationTrigger)
        {
            return;
        }

        SetAnimatorTrigger(targetTrigger);
    }

    [Client]
    private void SetAnimatorTrigger(string targetTrigger)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void DefensePoint::SetAnimatorTrigger(System.String)' called on server");
            return;
        }
        // A missing Animator skips the trigger, and _currentAnimationTrigger stays unchanged.
        if (_animator == null)
        {
            return;
        }

        _animator.SetTrigger(targetTrigger);
        _currentAnimationTrigger = targetTrigger;
    }

    [Client]
    private IEnumerator SetDelayedAnimationTrigger(string targetTrigger, float delayTime)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Collections.IEnumerator DefensePoint::SetDelayedAnimationTrigger(System.String,System.Single)' called on server");
            yield break;
        }
        // The client check runs before the wait, so on an instance without an active client the
        // coroutine ends at once.
        yield return new WaitForSeconds(delayTime);

        SetAnimatorTrigger(targetTrigger);
    }

    [Client]
    private void OnUnitSpawned()
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void DefensePoint::OnUnitSpawned()' called on server");
            return;
        }
        HandleWorldIndicator();
    }

    private void HandleWorldIndicator()
    {
        // With no renderers there is nothing to color, and the local player's unit is not read.
        if (_worldIndicatorRenderers.Length == 0)
        {
            return;
        }

        Color indicatorColor = PlayerControllerClient.Me.Unit.Type.IsMonsterUnitType()
            ? _worldIndicatorColorAsMonster : _worldIndicatorColorAsArmy;

        for (int i = 0; i < _worldIndicatorRenderers.Length; i++)
        {
            Renderer indicatorRenderer = _worldIndicatorRenderers[i];
 
            // Only the chosen RGB is applied and each renderer keeps its own alpha, so a
            // half-transparent indicator stays half-transparent.
            indicatorColor.a = indicatorRenderer.material.color.a;
            indicatorRenderer.material.color = indicatorColor;
        }
    }

    [Client]
    private void TryActivateTeleportInEffect()
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void DefensePoint::TryActivateTeleportInEffect()' called on server");
            return;
        }
        // A missing effect is logged as a prefab setup error instead of throwing.
        if (_teleportInParticleSystem == null)
        {
            Debug.LogError("Teleport in effect missing on DefensePoint prefab");
            return;
        }

        _teleportInParticleSystem.Play();
    }

    private void Awake()
    {
        // Cached here because OnStartServer, OnStartClient and the Building and Damageable
        // properties read _building.
        _building = GetComponent<Building>();
    }

    private void OnDestroy()
    {
        ClearEventListeners();

        // Raises Destroyed as the object goes away, so listeners hear of it even if the building
        // never died, then drops every instance listener.
        Destroyed.SafeInvoke(true);
        Destroyed = null;
    }

    private void ClearEventListeners()
    {
        // The guards let teardown run even when the building or its Damageable is already gone.
        if (_building != null
            && _building.Damageable != null)
        {
            _building.Damageable.Died -= OnServerBuildingDestroyed;
            _building.Damageable.Damaged -= OnClientBuildingDamaged;
        }

        PlayerControllerClient.LocalUnitSpawned -= OnUnitSpawned;
    }
}
