using Assets.Scripts.Abilities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Assets.Scripts.Analytics.Events.Data;
using Assets.Scripts.Bonus;
using Assets.Scripts.Interfaces;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.V2;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Server;
using Assets.Scripts.Spectating;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Units.Controllers;
using Assets.Scripts.Units.Controllers.MovementControllers;
using Assets.Scripts.Units.State;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using BehaviorDesigner.Runtime;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Utils;
using SceneUtil = Assets.Scripts.Utils.SceneUtil;

    /// <summary>
    /// Networked unit base. The two sync vars use dirty bit 1 for PlayerName and bit 2 for the game
    /// server id, and the setters, OnSerialize and OnDeserialize must all agree on this. The send
    /// interval of 1 second is also returned by GetNetworkSendInterval.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [RequireComponent(typeof(Damageable),
        typeof(UnitNetworkController),
        typeof(UnitCameraController))]
    [RequireComponent(typeof(UnitVisualController), typeof(UnitUiController))]
    [Skip]
    [NetworkSettings(sendInterval = 1f)]
    public abstract class BaseUnit : CobraNetworkBehaviour, IResource<UnitType>, IBonusHandler, ISpectateable
    {
        /// <summary>
        /// Called as soon as the unit has been destroyed, as a macro function of a normal unity OnDestroy (see: OnDestroy method in network behaviour)
        /// </summary>
        /// <param name="timePlayed">How long does the unit lived</param>
        public delegate void UnitDestroyed(float timePlayed);

        /// <summary>
        /// Taken from Time.time in Awake. TimeAlive is measured from this value.
        /// </summary>
        private float _timeCreated;
        public UnitSpawnController SpawnController { get; private set; }
        public UnitSocialController SocialController { get; private set; }
        public UnitUiController UiController { get; private set; }
        public UnitGameEventHandler EventHandler { get; private set; }

        public UnitAutoAimController AutoAimController { get; private set; }

        /// <summary>
        /// Used for managing all the visual aspects of the unit
        /// </summary>
        public UnitVisualController VisualController { get; private set; }

        /// <summary>
        /// Contains all abilities of this unit
        /// </summary>
        public UnitAbilityManager Abilities { get; private set; }

        /// <summary>
        /// Controls the movement of the unit
        /// </summary>
        public BaseUnitMovementController MovementController { get; private set; }

        /// <summary>
        /// Used for when the unit can control attack from various projectile (artillery) distances
        /// </summary>
        public BaseUnitArtilleryController ArtilleryController { get; private set; }

        /// <summary>
        /// Controls all the networking aspects of the unit
        /// </summary>
        public UnitNetworkController NetworkController { get; private set; }

        public UnitCameraController CameraController { get; private set; }

        /// <summary>
        /// Handles all the unit died logic and flow
        /// </summary>
        public UnitDeathController DeathController { get; private set; }
        public StunEffectStateHandler StunStateHandler { get; private set; }
        public ShieldEffectStateHandler ShieldStateHandler { get; private set; }
        public BuffEffectStateHandler BuffStateHandler { get; private set; }

        public AirborneHandler AirborneHandler { get; private set; }
        /// <summary>
        /// Controls the area of the view range of the unit, used for dynamic culling among other things
        /// </summary>
        public UnitNetworkViewController NetworkViewController { get; private set; }

        /// <summary>
        /// Controls all temporal (temporaliy) stat modifiers for this unit.
        /// </summary>
        public UnitTemporalStatModifiers TemporalStatModifiers { get; private set; }

        /// <summary>
        /// Keeps track, updates and manages different states for the corresponding unit.
        /// </summary>
        public UnitStatesHandler StatesHandler { get; private set; }

        public BasePlayerController PlayerController { get; private set; }
        public Units.UnitHealthStateManager UnitHealthStateManager { get; private set; }
        public Damageable Damageable { get; private set; }
        public event Action<PlayerInputCommandInput, bool> PreInput;
        public event Action<PlayerInputCommandInput, bool> PostInput;
        public event Action<BasePlayerController> PlayerControllerAssigned;

        /// <summary>
        /// Called when the current player has found their corresponding unit; only applied on if the current unit is the exact unit as the player owns.
        /// </summary>
        public event Action FlaggedAsLocalPlayerUnit;
        
        /// <summary>
        /// Called when this unit earns score from activating some ability
        /// </summary>
        public event Action<BaseAbility, float, BaseUnit> ScoreIncrease;

        /// <summary>
        /// Called when the unit has been killed
        /// </summary>
        public event UnitDestroyed Destroyed;

        /// <summary>
        /// Called when the unit's visibility has been changed client wise
        /// </summary>
        public event Action<BaseUnit, bool> UnitVisibilityChanged;
        
        public bool IsVisible { get; private set; }
        public bool IsLocalUnit { get; private set; }
        [JsonProperty, SerializeField] private UnitType _type;
        public UnitType Type => _type;

        /// <summary>
        /// The last network input that this unit entity person.
        /// </summary>
        public PlayerInputCommandInput LastPlayerInput { get; private set; }

        /// <summary>
        /// The duration of time when this unit has been received no input from the client
        /// </summary>
        public float NoInputDuration { get; private set; }

        /// <summary>
        /// Used to get deterministic random values
        /// </summary>
        public DeterminsticNetworkRandom DeterminsticNetworkRandom { get; private set; }

        /// <summary>
        /// Every type that is not a monster type, including minions and tutorial units, is
        /// spectated as Army.
        /// </summary>
        public SpectatingType SpectatingType => Type.IsMonsterUnitType() ? SpectatingType.Monster : SpectatingType.Army;

        /// <summary>
        /// Gets the area that this unit sees around itself. Often defines what other player can see.
        /// </summary>
        public PlayerNetworkViewArea NetworkViewArea { get { return NetworkViewController.NetworkViewArea; } }

        /// <summary>
        /// Returns the transform of the current unit. Could return null if the unit doesn't exist anymore.
        /// </summary>
        public Transform Transform { get { return this ? gameObject ? transform : null : null; } }

        public BaseUnitRoundData BaseUnitRoundData { get; private set; }
        public UnitEquippedItems UnitEquippedItems { get; private set; }

        [HideInInspector, SyncVar]
        public string PlayerName;
        [SyncVar] 
        private int _gameServerIdSyncVar;
        public int GameServerId => _gameServerIdSyncVar;

        /// <summary>
        /// Denotes whether the player unit has control over this unit. Works on server and client side.
        /// </summary>
        public bool HasControl {
            get
            {
                // Tutorial units are always controllable, even before a player controller is
                // assigned.
                if (Type.IsTutorialUnitType())
                {
                    return true;
                }
                if (PlayerController == null)
                {
                    return false;
                }
                // On the server, bot-driven units count as controlled. Anything else needs IsMine.
                return (isServer && PlayerController.ServerController != null
                        && PlayerController.ServerController.IsBot) || IsMine;
            }
        }

        /// <summary>
        /// Denotes whether this unit is the client player's unit. Only works on client side.
        /// </summary>
        public bool IsMine
        {
            get
            {
                // A netId of 0 means the unit has no network identity yet, so it cannot be matched
                // to anyone's unit.
                if (this == null || netId.Value == 0)
                {
                    return false;
                }
                // On a host, a Me.UnitNetId of 0 means no unit has been assigned yet, and that
                // counts as not mine.
                if (isServer && isClient)
                {
                    // HOST
                    if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.UnitNetId != 0)
                    {
                        return PlayerControllerClient.Me.UnitNetId == netId.Value;
                    }
                    return false;
                }
                // A dedicated server owns no unit.
                if (isServer)
                {
                    return false;
                }
                if (PlayerControllerClient.Me == null)
                {
                    return false;
                }
                // client only
                uint myUnitId = PlayerControllerClient.Me.UnitNetId;
                //If we are currently choosing units, treat it as if we have no units.
                if (myUnitId == 0 && !PlayerControllerClient.Me.UnitSelectionControllerClient.IsShowingUnitSelection)
                {
                    return false;
                }
                return myUnitId == netId.Value;
            }
        }

        public string PublicId
        {
            get
            {
                if (PlayerController == null)
                {
                    return null;
                }
                if (PlayerController.ServerController == null)
                {
                    return null;
                }
                return PlayerController.ServerController.PublicId;
            }
        }

        public bool IsBotPlayer =>
            PlayerController != null && PlayerController.ServerController != null && PlayerController.ServerController.IsBot;

        /// <summary>
        /// TemporalStatModifiers and IsVisible are set before Awake runs, so they are set even when
        /// Awake removes the component.
        /// </summary>
        protected BaseUnit()
        {
            IsVisible = true;
            TemporalStatModifiers = new UnitTemporalStatModifiers(this);
        }

        protected virtual void Awake()
        {
            //Movement component is required so we want to check it first to prevent faulty logic
            MovementController = GetComponent<BaseUnitMovementController>();
            // Destroy(this) removes only this component. Every other controller field stays null,
            // and the Died hook is never attached.
            if (MovementController == null)
            {
                Debug.LogErrorFormat("Movement controller not found on unit {0}!", name);
                Destroy(this);
            }
            else
            {
                NetworkController = GetComponent<UnitNetworkController>();
                CameraController = GetComponent<UnitCameraController>();
                UiController = GetComponent<UnitUiController>();
                VisualController = GetComponent<UnitVisualController>();
                DeathController = GetComponent<UnitDeathController>();
                ArtilleryController = GetComponent<BaseUnitArtilleryController>();
                Abilities = GetComponent<UnitAbilityManager>();
                EventHandler = GetComponent<UnitGameEventHandler>();
                SocialController = GetComponent<UnitSocialController>();
                SpawnController = GetComponent<UnitSpawnController>();
                NetworkViewController = GetComponent<UnitNetworkViewController>();
                AutoAimController = GetComponent<UnitAutoAimController>();
                UnitHealthStateManager = GetComponent<Units.UnitHealthStateManager>();

                // The state handlers are plain objects created per unit. OnInternalDestroy and
                // ClearEventListeners dispose of them.
                StatesHandler = new UnitStatesHandler(this);
                
                StunStateHandler = new StunEffectStateHandler(this);
                ShieldStateHandler = new ShieldEffectStateHandler(this);
                BuffStateHandler = new BuffEffectStateHandler(this);
                
                DeterminsticNetworkRandom = new DeterminsticNetworkRandom();

                _timeCreated = Time.time;
                this.Damageable = GetComponent<Damageable>();
                AirborneHandler = GetComponent<AirborneHandler>();
                
                // Server-side death logic is hooked here, once per unit. Client-side death hooks
                // are added in OnStartClient and FlagAsPlayerOwnedUnit.
                this.Damageable.Died += (a) =>
                {
                    if (isServer)
                    {
                        UnitDiedOnServer();
                    }
                };
            }
        }

        /// <summary>
        /// Called when the on the client when the local player has been assigned to the unit. No guarantees when this function is called, if it even called. In later versions, it is deprecated and therefore never called anymore. Legacy from [Cobra]
        /// </summary>
        [Client]
        protected override void OnStartClientWithLocalPlayerControllerAssigned()
        {
            // Monster, minion and tutorial units start visible on every client. Every other type
            // starts hidden but with its GameObject active, so later visibility updates can reveal
            // it.
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void BaseUnit::OnStartClientWithLocalPlayerControllerAssigned()' called on server");
                return;
            }
            if (this == null || gameObject == null)
            {
                return;
            }
            //If anything of the all unit types aren't considered in this logic that the current client can't see anything by default which could lead to defects down the line.
            if (Type.IsMonsterUnitType() || Type.IsMinionUnitType() || Type.IsTutorialUnitType())
            {
                SetVisibility(isVisible: true, setGameObjectActive: true);
                return;
            }
            SetVisibility(isVisible: false, setGameObjectActive: true);
        }

        public override void OnNetworkDestroy()
        {
            // This removes the unit from spectating and drops all listeners, so destroyed units
            // keep no subscribers alive.
            base.OnNetworkDestroy();
            //Used to get references of all units to be used by the spectating system
            SpectatingManager.RemoveSpectatingBaseUnit(this);

            //Remove all events listeners to prevent idle memory block in memory
            ClearEventListeners();
        }

        [Server]
        public virtual void ActivateBonus(IBonus bonus)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void BaseUnit::ActivateBonus(Assets.Scripts.Bonus.IBonus)' called on client");
                return;
            }
            // Health bonuses heal by a relative amount. Score bonuses raise ScoreIncrease with a
            // null ability. Any other bonus type has no effect here.
            switch (bonus.Type)
            {
                case BonusType.Health:
                    Damageable.HealRelative(bonus.Amount);
                    break;
                case BonusType.Score:
                    ScoreIncrease.SafeInvoke(null, bonus.Amount, this);
                    break;
            }
        }

        protected override void OnInternalDestroy()
        {
            if (!SceneUtil.IsPlaying)
            {
                return;
            }
            // An alive unit is killed first, so Died subscribers run before the listeners are
            // cleared below. Destroyed receives the lifetime in seconds.
            if (Damageable != null && Damageable.IsAlive)
            {
                Damageable.Kill();
            }
            if (Destroyed != null)
            {
                Destroyed(TimeAlive);
            }
            ClearEventListeners();
            UnitManager.RemoveUnit(this);
            BuffStateHandler?.Dispose();
            ShieldStateHandler?.Dispose();
            StunStateHandler?.Dispose();
        }

        public void SetPlayerController(BasePlayerController playerController)
        {
            // On the server this event can trigger OnStartServerWithPlayerController when
            // OnStartServer ran before a controller existed.
            PlayerController = playerController;
            PlayerControllerAssigned.SafeInvoke(playerController);
        }

        /// <summary>
        /// Can be used to set the visibility of the unit and its gameobjects; Only call this function on the client and present logic where this needs be applied on both client and server.
        /// </summary>
        /// <param name="isVisible"></param>
        /// <param name="setGameObjectActive"></param>
        [Client]
        public void SetVisibility(bool isVisible, bool setGameObjectActive = true)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void BaseUnit::SetVisibility(System.Boolean,System.Boolean)' called on server");
                return;
            }
            // A request to show a unit is ignored when IsVisible is false but the GameObject is
            // already active in the hierarchy. In that case IsVisible stays false and no event is
            // raised.
            if (isVisible && !IsVisible && setGameObjectActive && gameObject.activeInHierarchy)
            {
                //hmm, is the visibility already happening? if so, skipt it.
                return;
            }
            IsVisible = isVisible;
            if (setGameObjectActive)
            {
                // When setGameObjectActive is false, only the renderers and UI change. Components
                // on the GameObject keep running.
                gameObject.SetActive(isVisible);
            }
            VisualController.SetRenderersVisibility(isVisible);
            UiController.SetVisible(isVisible);
            UnitVisibilityChanged.SafeInvoke(this, isVisible);
        }

        [Client]
        public void SetupUnitAffiliation()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void BaseUnit::SetupUnitAffiliation()' called on server");
                return;
            }
            UiController.SetupUnitAffiliation();
            VisualController.SetupUnitAffiliation();
        }

        /// <summary>
        /// Flags this unit as the corresponding local player unit; will have essential consequences on the runtime logic of the unit regarding visibility, perspective and power.
        /// </summary>
        public virtual void FlagAsPlayerOwnedUnit()
        {
            // The client death hook and forced visibility apply only to human players. Bots skip
            // them but are still flagged as local.
            if (!PlayerController.ServerController.IsBot)
            {
                Damageable.Died += delegate { LocalUnitDiedOnClient(); };
                SetVisibility(true, true);
            }
            // The per-type player counter only counts on client processes, including a host.
            if (WelrenexNetworkManager.IsClient)
            {
                UnitManager.IncrementUnitPlayerCounter(Type);
            }
            IsLocalUnit = true;
            FlaggedAsLocalPlayerUnit.SafeInvoke();
        }

        [Client]
        protected virtual void LocalUnitDiedOnClient()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void BaseUnit::LocalUnitDiedOnClient()' called on server");
                return;
            }
        }

        [Client]
        protected virtual void UnitDiedOnClient()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void BaseUnit::UnitDiedOnClient()' called on server");
                return;
            }
            SpectatingManager.RemoveSpectatingBaseUnit(this);
        }

        /// <summary>
        /// Called on remote clients when this unit moved server sided
        /// </summary>
        /// <param name="delta"></param>
        [Client]
        public virtual void RemoteUnitMovedOnClient(Vector3 delta)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void BaseUnit::RemoteUnitMovedOnClient(UnityEngine.Vector3)' called on server");
                return;
            }
        }

        [Client]
        public virtual void RemoteUnitRotatedOnClient(float rotation)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void BaseUnit::RemoteUnitRotatedOnClient(System.Single)' called on server");
                return;
            }
        }

        [Client]
        public override void OnStartClient()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void BaseUnit::OnStartClient()' called on server");
                return;
            }
            // A host already registered the unit in OnStartServer, so only pure clients register
            // here, to avoid a duplicate entry.
            if (!WelrenexNetworkManager.IsServer)
            {
                UnitManager.RegisterUnit(this);
            }

            base.OnStartClient();

            //Used to get references of all units to be used by the spectating system
            SpectatingManager.AssignSpectatingBaseUnit(this);
            // Death handling on the client runs only while the GameObject is active, so hidden
            // units do not trigger it.
            Damageable.Died += delegate
            {
                if (gameObject.activeSelf)
                {
                    UnitDiedOnClient();
                }
            };
        }

        [Client]
        public virtual void SetControlScheme()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void BaseUnit::SetControlScheme()' called on server");
                return;
            }
            // Ability buttons are cleared before re-registration, so buttons from a previous unit
            // do not remain. The callback sets up one button and one spawn counter per registered
            // ability index.
            ControlManager.instance.ClearAbilityButtons();
            Abilities.AbilityRegisteredHandler((registeredAbility, abilityIndex) =>
            {
                ControlManager.instance.SetupAbilityButton(registeredAbility, abilityIndex);
                Abilities.SetupSpawnAbilityCounter(registeredAbility, abilityIndex);
            });
        }

        [Server]
        public void Setup(string playerName, int playerGameServerId, UnitEquippedItems unitEquippedItems)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void BaseUnit::Setup(System.String,System.Int32,Assets.Scripts.Networking.Meta.Objects.UnitEquippedItems)' called on client");
                return;
            }
            // Assigning through the Network* setters marks the dirty bits, so these values reach
            // clients in the next update.
            NetworkPlayerName = playerName;
            UnitEquippedItems = unitEquippedItems;
            Network_gameServerIdSyncVar = playerGameServerId;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            UnitManager.RegisterUnit(this);
            // OnStartServerWithPlayerController runs once in both cases: immediately if a
            // controller is already set, otherwise on the first assignment.
            if (PlayerController == null)
            {
                PlayerControllerAssigned += OnPlayerControllerAssignedServer;
            }
            else
            {
                OnStartServerWithPlayerController();
            }
        }

        [Server]
        private void OnPlayerControllerAssignedServer(BasePlayerController basePlayerController)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void BaseUnit::OnPlayerControllerAssignedServer(Assets.Scripts.Player.Controller.BasePlayerController)' called on client");
                return;
            }
            // The handler unsubscribes before doing the setup, so a later controller assignment
            // does not repeat it.
            PlayerControllerAssigned -= OnPlayerControllerAssignedServer;
            OnStartServerWithPlayerController();
        }

        [Server]
        protected virtual void OnStartServerWithPlayerController()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void BaseUnit::OnStartServerWithPlayerController()' called on client");
                return;
            }
            // On a host, the server side is also a client and would otherwise keep the unit
            // hidden.
            if (WelrenexNetworkManager.IsClient)
            {
                SetVisibility(isVisible: true, setGameObjectActive: true);
            }
            var scoreLoggerTracker = PlayerController.ServerController.PlayerScoreSessionProgressTracker;
            // Round data is kept only for non-bot players that have a score tracker. Every
            // non-army type gets MonsterUnitRoundData.
            if (scoreLoggerTracker != null && !IsBotPlayer)
            {
                BaseUnitRoundData = Type.IsArmyUnitType() ? new ArmyUnitRoundData(this, scoreLoggerTracker.TotalRewards) : (BaseUnitRoundData) new MonsterUnitRoundData(this, scoreLoggerTracker.TotalRewards);
            }
        }
        
        [Server]
        protected virtual void UnitDiedOnServer()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void BaseUnit::UnitDiedOnServer()' called on client");
                return;
            }
            // Removing the behavior tree stops its AI from acting on the dead unit.
            UnityEngine.Object.Destroy(GetComponent<BehaviorTree>());
        }

        /// <summary>
        /// Handles the logic and visuals regarding the corresponding player input. First function to be called each frame if player control this unit.
        /// </summary>
        /// <param name="input">The player input this unit has pressed for the corresponding frame</param>
        /// <param name="isFirstExecution">Is this not a correction sample?</param>
        public virtual void HandleInput(PlayerInputCommandInput input, bool isFirstExecution)
        {
            // Input is dropped entirely outside the Running game state and for dead units. In
            // those cases no events fire and no tick runs.
            if (CobraStateMachine.Instance.GameState != GameStateType.Running)
            {
                return;
            }
            if (!Damageable.IsAlive)
            {
                return;
            }

            PreInput.SafeInvoke(input, isFirstExecution);

            if (!input.DoesContainData)
            {
                // Each empty input frame adds one fixed timestep. For example, 50 empty frames at
                // 0.02 s add 1 s.
                NoInputDuration += Time.fixedDeltaTime;
            }
            LastPlayerInput = input;
            // Seeding from the input frame makes random values repeat exactly for the same frame,
            // including when a correction replays it.
            DeterminsticNetworkRandom.SetSeed((uint)input.Frame);
            // PreInput observers see the state before this tick, and PostInput observers see it
            // after the tick.
            Tick(input, isFirstExecution);
            if (isFirstExecution)
            {
                // The view area moves only on the first execution of a frame, not on correction
                // replays.
                SetViewArea(input);
            }
            PostInput.SafeInvoke(input, isFirstExecution);
        }

        private void SetViewArea(PlayerInputCommandInput input)
        {
            var viewArea = ArtilleryController.IsArtilleryMode
                ? ArtilleryController.GetCrosshairViewArea()
                : GetViewArea(input);

            //this needs to be here to be able to view projectiles, do not know why yet
            if (ArtilleryController.IsArtilleryMode && isClient &&
                CameraController.CameraFollowTarget != null)
            {
                // In artillery mode on a client with a follow target, the camera target is moved
                // to the crosshair area. The network view area is not updated in this branch.
                CameraController.CameraFollowTarget.position = viewArea;
            }
            else
            {
                NetworkViewController.SetViewArea(viewArea);
            }
        }

        /// <summary>
        /// Gets the view area of the current unit for the corresponding frame; denotes how much extra area the client should also receive for from the server.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected virtual Vector3 GetViewArea(PlayerInputCommandInput input)
        {
            return transform.position;
        }

        private void Tick(PlayerInputCommandInput input, bool isFirstExecution)
        {
            // Per-frame order: abilities, stat modifiers, states and auto aim all run before
            // movement, so movement uses this frame's results from them.
            Abilities.Tick(input, isFirstExecution);
            TemporalStatModifiers.Tick();
            StatesHandler.Tick();
            AutoAimController.Tick(input, isFirstExecution);
            MovementController.Tick(input, isFirstExecution);
        }

        private void ClearEventListeners()
        {
            PreInput = null;
            PostInput = null;
            PlayerControllerAssigned = null;
            FlaggedAsLocalPlayerUnit = null;
            ScoreIncrease = null;
            UnitVisibilityChanged = null;
            // StatesHandler is disposed here as well as its listeners being cleared. This runs
            // from both OnNetworkDestroy and OnInternalDestroy.
            StatesHandler.Dispose();
        }

        public virtual void OnSynced()
        {
        }

        public float TimeAlive => Time.time - _timeCreated;

        public bool IsAlliedWith(BaseUnit toCheck)
        {
            // Alliance is decided by the caller's type. Monsters ally with monsters and minions,
            // army units ally with army units, and every other pairing returns false.
            if (Type.IsMonsterUnitType() && (toCheck.Type.IsMonsterUnitType() || toCheck.Type.IsMinionUnitType()))
            {
                return true;
            }
            return Type.IsArmyUnitType() && toCheck.Type.IsArmyUnitType();
        }

        #region Network Functions

        public string NetworkPlayerName 
        {
            get 
            { 
                return PlayerName; 
            }
            [param: In] 
            set
            {
                // The dirty bit must match the mask tested in OnSerialize: 1 for PlayerName.
                SetSyncVar<string>(value, ref PlayerName, 1u);
            }
        }

        public int Network_gameServerIdSyncVar
        {
            get 
            { 
                return _gameServerIdSyncVar; 
            }
            [param: In] 
            set
            {
                // The dirty bit must match the mask tested in OnSerialize: 2 for the game server
                // id.
                SetSyncVar<int>(value, ref _gameServerIdSyncVar, 2u);
            }
        }

        public override float GetNetworkSendInterval()
        {
            return 1f;
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool result = base.OnSerialize(writer, forceAll);
            // A full write sends both values with no mask. OnDeserialize with initialState reads
            // them in the same order, name first and then id.
            if (forceAll)
            {
                writer.Write(PlayerName);
                writer.WritePackedUInt32((uint)_gameServerIdSyncVar);
                return true;
            }

            bool wroteSyncVar = false;
            if ((base.syncVarDirtyBits & 1U) != 0U)
            {
                if (!wroteSyncVar)
                {
                    // The mask is written once, before the first changed value. The values follow
                    // in bit order. For example, mask 3 is followed by the name and then the id.
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteSyncVar = true;
                }
                writer.Write(PlayerName);
            }

            if ((base.syncVarDirtyBits & 2U) != 0U)
            {
                if (!wroteSyncVar)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteSyncVar = true;
                }
                // The int is cast through uint and back, so any int value, including negative
                // ones, round-trips unchanged.
                writer.WritePackedUInt32((uint)_gameServerIdSyncVar);
            }

            // When nothing is dirty, a zero mask is still written, because OnDeserialize always
            // reads a mask on delta updates.
            if (!wroteSyncVar)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return wroteSyncVar || result;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            if (initialState)
            {
                PlayerName = reader.ReadString();
                _gameServerIdSyncVar = (int)reader.ReadPackedUInt32();
                return;
            }

            // Fields are read in the same bit order they were written, so reading the name before
            // the id keeps the stream aligned.
            int changedVarBit = (int)reader.ReadPackedUInt32();
            if ((changedVarBit & 1) != 0)
            {
                PlayerName = reader.ReadString();
            }

            if ((changedVarBit & 2) != 0)
            {
                _gameServerIdSyncVar = (int)reader.ReadPackedUInt32();
            }
        }

        #endregion
    }
