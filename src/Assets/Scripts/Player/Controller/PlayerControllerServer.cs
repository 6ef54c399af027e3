/*
 * Runs the server side of one player's session, for both human clients and bots: login and
 * registration by session token, unit spawning with equipped abilities, death and respawn cleanup,
 * reconnection, forced disconnects and a few debug commands. Login takes two steps: LoggedIn
 * stores the login data and sets a private flag, and FinalizeClientLogin waits for that flag
 * before it marks the player logged in, starts idle checks and opens unit selection. SpawnUnit
 * builds the unit, hooks its death to UnitDiedHandler and registers abilities one frame later.
 * LogInputEvent and death handling push forward two absolute-time deadlines that the
 * CheckForIdleKick coroutine compares against once per second, and OnDestroy unregisters the
 * player.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Managers;
using Assets.Scripts.Messages;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Server;
using Assets.Scripts.Spectating;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units.Network.Remote;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;
using UnityEngine.Networking;
using WebSocketSharp;

namespace Assets.Scripts.Player.Controller {
    public sealed class PlayerControllerServer : BasePlayerController {
        /// <summary>
        /// Counts consecutive bad inputs only: any good input resets the counter, and the
        /// disconnect happens on the first bad input that takes the count above this value.
        /// </summary>
        [Tooltip("Maximum amount of malformed inputs to accept before kicking the player out of the game")]
        [Range(0f, 600f)]
        [SerializeField]
        private int _maxBadInputTolerance = 20;

        /// <summary>
        /// Compared as a deadline: each non-idle input sets _idleDisconnectTime to now plus this
        /// value.
        /// </summary>
        [Tooltip("The maximum time allowed (in seconds) for a player to be idle before kicking him out. 0 disables this function.")]
        [Range(0f, 600f)]
        [SerializeField]
        private float _maxIdleTime = 10f;

        /// <summary>
        /// Measured from UnitSelectionControllerServer.TimeStartedChoosingUnit, not from the last
        /// input, so activity inside the selection screen does not extend it.
        /// </summary>
        [Tooltip("The maximum time allowed (in seconds) for a player to be idle in unit selection before kicking him out. 0 disables this function.")]
        [Range(0f, 600f)]
        [SerializeField]
        private float _maxUnitSelectionIdleTime = 30f;

        /// <summary>
        /// Passed to DisableInputHandling at the start of every SpawnUnit.
        /// </summary>
        [Tooltip("Time to lock input when spawning a new unit for a player.")]
        [SerializeField]
        private float _respawnInputLockDuration = 0.2f;

        /// <summary>
        /// Set to 1 by BindToBotController; nothing else in this class writes it.
        /// </summary>
        [HideInInspector]
        public int MutationPoints;

        /// <summary>
        /// Set true in OnStartServer and cleared by the next SpawnUnit, which then asks for a
        /// delayed spawn effect.
        /// </summary>
        [HideInInspector]
        public bool IsFirstSpawnInRound;

        /// <summary>
        /// Absolute Time.time deadline for the idle kick, not a duration; refreshed by non-idle
        /// input, by death and while the player is not actively playing.
        /// </summary>
        private float _idleDisconnectTime;

        /// <summary>
        /// Absolute Time.time deadline for the kick when no input arrives, set to now plus the
        /// network DisconnectTimeout converted from milliseconds to seconds.
        /// </summary>
        private float _noInputReceivedDisconnectionTime;

        private UnitSelectionControllerServer _unitSelectionControllerServer;

        private int _badInputCounter;

        /// <summary>
        /// Set at the end of LoggedIn and polled by FinalizeClientLogin, so the client-side
        /// finalize step cannot complete before the server-side login data exists.
        /// </summary>
        private bool _serverControllerLoggedIn;

        public static event Action<PlayerControllerServer> PlayerLoggedIn;

        public static event Action<PlayerControllerServer> PlayerReconnected;

        public event Action<PlayerControllerServer, BaseUnit> UnitSpawned;

        public event Action<PlayerControllerServer> Disconnected;

        public bool IsSimulatingDisconnection { get; set; }

        public int GameServerId { get; private set; }

        public InternalLoginResponse LoginResponse { get; private set; }

        public PlayerMetaStateManager PlayerMetaStateManager { get; private set; }

        private PlayerSessionProgressTracker PlayerSessionProgressTracker { get; set; }

        public PlayerSessionProgressTracker PlayerScoreSessionProgressTracker { get; private set; }

        /// <summary>
        /// Seconds of input lock left; DisableInputHandling sets it and FixedUpdate counts it down,
        /// so it goes below zero once the lock has expired.
        /// </summary>
        public float InputDisableTime { get; private set; }

        public float RespawnInputLockDuration {
            get { return _respawnInputLockDuration; }
        }

        /// <summary>
        /// Starts at float.MinValue from OnStartServer so that, before any death, now minus this
        /// value is huge.
        /// </summary>
        public float LastUnitDiedTime { get; private set; }

        public bool IsLoggedIn { get; private set; }

        public bool IsReconnecting { get; private set; }

        public string PlayerId { get; private set; }

        public string SessionToken { get; private set; }

        public float LoginTime { get; private set; }

        public string PublicId { get; private set; }

        public string ClientSessionId { get; private set; }

        public string ClientGameVersion { get; private set; }
        public string ClientApplicationPlatform { get; private set; }

        public string ClientUDID { get; private set; }

        public bool IsKicked { get; private set; }

        public string GameLiftPlayerSession { get; private set; }

        /// <summary>
        /// A controller is a bot exactly when BindToBotController has been given a non-null
        /// BotController.
        /// </summary>
        public bool IsBot {
            get { return BotController != null; }
        }

        public UnitSelectionControllerServer UnitSelectionControllerServer {
            get { return _unitSelectionControllerServer; }
        }

        public string PlayerName { get; private set; }

        public int PlayerRank { get; private set; }

        public BotController BotController { get; private set; }

        public int PlayerArena { get; set; }

        public bool IsBotTakeOver { get; private set; }

        public bool IsDisconnectedDueToConnectionError { get; private set; }

        public void CmdForceKillMonsters()
        {
            // Guarded by the shared DebugMode flag so this debug command does nothing outside
            // debug builds.
            if (!StaticConfigurationManager.SharedConfiguration.DebugMode)
            {
                Debug.LogError("CmdForceKillMonsters called on production!!!");
                return;
            }

            if (CobraStateMachine.Instance.GameState != GameStateType.Running)
            {
                return;
            }

            // Kills only living monsters, so a monster that is already dead is not killed a second
            // time.
            var monsters = FindObjectsOfType(typeof (BaseMonster));
            foreach (BaseMonster monster in monsters)
            {
                if (monster.Damageable.IsAlive)
                {
                    monster.Damageable.Kill(false);
                }
            }
        }

        public void CmdForceKillDefensePoints()
        {
            if (!StaticConfigurationManager.SharedConfiguration.DebugMode)
            {
                Debug.LogError("CmdForceKillDefensePoints called on production!!!");
                return;
            }

            if (CobraStateMachine.Instance.GameState != GameStateType.Running)
            {
                return;
            }

            var defensePoints = FindObjectsOfType(typeof (DefensePoint));
            // Vector3.zero doubles as "no defense point was killed": the loop keeps the position
            // of the last living point it kills, and the monster move below is skipped if it is
            // still zero.
            var targetLocation = Vector3.zero;
            foreach (DefensePoint defensePoint in defensePoints)
            {
                var damageable = defensePoint.GetComponent<Damageable>();
                if (damageable != null && damageable.IsAlive)
                {
                    targetLocation = damageable.transform.position;
                    damageable.Kill(false);
                }
            }

            if (targetLocation == Vector3.zero)
            {
                return;
            }

            var monsters = FindObjectsOfType(typeof (BaseMonster));
            foreach (BaseMonster monster in monsters)
            {
                // Every monster is moved, alive or not, to that last killed point.
                monster.transform.position = targetLocation;
            }
        }

        public void CmdChangeUnit()
        {
            // Allowed only while running or in unit selection, and not while a monster is being
            // selected.
            if ((CobraStateMachine.Instance.GameState != GameStateType.Running &&
                CobraStateMachine.Instance.GameState != GameStateType.UnitSelection) || UnitSelectionControllerServer.IsSelectingMonster)
            {
                return;
            }

            if (Unit != null)
            {
                // Kill is given true here and false in the other debug paths; the unit is killed
                // before the selection screen is shown again.
                Unit.Damageable.Kill(true);
            }

            if (!UnitSelectionControllerServer.IsSelectingMonster)
            {
                UnitSelectionControllerServer.TryShowUnitSelectionToClient(true);
            }
        }

        public void CmdDamageUnit(float relativeDamage = 0.25f)
        {
            if (Unit == null)
            {
                return;
            }
            // DamageRelative scales the damage by the unit itself; with the default 0.25 the unit
            // loses a quarter on that relative scale.
            Unit.Damageable.DamageRelative(relativeDamage);
        }

        [Server]
        public bool ValidateEquippedItemsSelection(UnitEquippedItems equippedItems)
        {
            // Each [Server] method starts with this guard, which logs and returns when
            // NetworkServer is not active, so client-side calls have no effect.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Boolean Assets.Scripts.Player.Controller.PlayerControllerServer::ValidateEquippedItemsSelection(Assets.Scripts.Networking.Meta.Objects.UnitEquippedItems)' called on client");
                return false;
            }
            if (equippedItems == null)
            {
                Debug.LogWarning("Player attempted to select null equipped items!");
                return false;
            }

            // Allow everything for bots
            if (IsBot)
            {
                return true;
            }

            // Ability checks are skipped entirely in dev mode or when ability validation is turned
            // off in the server configuration.
            if (StaticConfigurationManager.GameServerConfiguration.DevMode ||
                !StaticConfigurationManager.GameServerConfiguration.ValidateAbilities)
            {
                return true;
            }

            if (PlayerMetaStateManager == null)
            {
                Debug.LogWarning("Player attempted to select equipped items without a PlayerMetaStateManager being created!");
                return false;
            }

            // Validate abilities
            foreach (AbilityType ability in equippedItems.Abilities)
            {
                if (ability == AbilityType.None)
                {
                    continue;
                }

                var metadata = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(ability);
                if (null != metadata && metadata.IsBuiltin)
                {
                    continue;
                }
                var armoryItem = PlayerMetaStateManager.GetArmoryItemDataById(ability);
                if (armoryItem == null || armoryItem.Level == 0)
                {
                    Debug.LogWarningFormat("Player tried to equip item he doesn't have! ({0})", ability);
                    return false;
                }
            }

            return true;
        }

        public void CmdTrySpectateArmyUnit(uint unitNetworkId)
        {
            // Only spectate if we're a dead army unit
            if (Unit == null || Unit.Damageable.IsAlive)
            {
                return;
            }

            var unitNetworkObject = NetworkServer.FindLocalObject(new NetworkInstanceId(unitNetworkId));
            if (unitNetworkObject == null)
            {
                return;
            }

            var spectateable = unitNetworkObject.GetComponent<ISpectateable>();
            if (spectateable == null)
            {
                return;
            }

            Unit.NetworkViewArea.Spectate(spectateable);
        }

        protected override void Awake()
        {
            base.Awake();

            // Cached once, as the unit selection controller on the same GameObject; the commands,
            // idle checks and reconnection use it through the property.
            _unitSelectionControllerServer = GetComponent<UnitSelectionControllerServer>();
        }

        [Server]
        public void BindToBotController(BotController botController)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerServer::BindToBotController(Assets.Scripts.Player.Controller.BotController)' called on client");
                return;
            }
            if (botController == null)
            {
                return;
            }

            BotController = botController;
            // Bots get fixed values of 1 for mutation points and rank instead of values from login
            // data.
            MutationPoints = 1;
            PlayerRank = 1;
        }

        protected override void InternalUnitAssosicated(BaseUnit unit, bool shouldSendId)
        {
            base.InternalUnitAssosicated(unit, shouldSendId);

            // Don't send spawn message for bots
            if (IsBot)
            {
                return;
            }

            SendUnitIdMessage();
        }

        [Server]
        public void ForceDisconnection(ForcedDisconnectionType forcedDisconnectionType)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerServer::ForceDisconnection(Assets.Scripts.Types.ForcedDisconnectionType)' called on client");
                return;
            }
            // Nothing happens when there is no live client connection, so the flags below are only
            // set when a disconnect is actually sent.
            if (ClientController == null || connectionToClient == null || !connectionToClient.isConnected)
            {
                return;
            }
            // Example: Idle gives IsKicked true and a false connection-error flag,
            // NormalDisconnection gives both false, and any other type such as NoInputReceived or
            // BadInputReceived gives a connection error without a kick.
            IsDisconnectedDueToConnectionError = forcedDisconnectionType != ForcedDisconnectionType.NormalDisconnection &&
                                             forcedDisconnectionType != ForcedDisconnectionType.Idle;
            IsKicked = forcedDisconnectionType == ForcedDisconnectionType.Idle;
            WelrenexNetworkManager.Instance.DisconnectClient(connectionToClient, forcedDisconnectionType);
        }

        [Server]
        public void Reconnected()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerServer::Reconnected()' called on client");
                return;
            }
            // Called by reconnection flow

            if (IsBot)
            {
                return;
            }

            // A living unit keeps the player in the game: its network handlers are rebound, and
            // its id is sent again one frame later and marked as a reconnection. Without a living
            // unit the player goes back to unit selection.
            if (Unit != null && Unit.Damageable.IsAlive)
            {
                Unit.NetworkController.RebindNetworkUnitHandlers();
                PromiseUtils.WaitForEndOfFrame().Done(() => SendUnitIdMessage(true));
            } else
            {
                UnitSelectionControllerServer.TryShowUnitSelectionToClient(false);
            }

            PlayerReconnected.SafeInvoke(this);

            // The reconnecting flags are cleared only after PlayerReconnected has been raised, so
            // listeners still see IsReconnecting as true.
            IsReconnecting = false;
            IsSimulatingDisconnection = false;
            Debug.LogFormat("Completed reconnection for player: {0}", PlayerName);
        }

        [Server]
        public void UpdatePlayerRank(int newRank)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerServer::UpdatePlayerRank(System.Int32)' called on client");
                return;
            }
            // Kept in two places, the property and the meta state's PlayerData, so that both stay
            // in sync; the second is skipped when the meta state or its data is missing.
            PlayerRank = newRank;
            if (PlayerMetaStateManager != null && PlayerMetaStateManager.PlayerData != null)
            {
                PlayerMetaStateManager.PlayerData.Rank = newRank;
            }
        }

        [Server]
        public void LoggedIn(string sessionToken,
            InternalLoginResponse response,
            string gameLiftPlayerSession = null,
            string clientSessionId = null,
            string clientGameVersion = null,
            string clientApplicationPlatform = null,
            string clientUdid = null)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerServer::LoggedIn(System.String,Assets.Scripts.Networking.Meta.Responses.InternalLoginResponse,System.String,System.String,System.String,System.String,System.String)' called on client");
                return;
            }
            // A second login is refused, so the stored session data and registration from the
            // first call stay.
            if (IsLoggedIn)
            {
                Debug.LogWarning("Player attempted to log in more than once!");
                return;
            }

            LoginTime = Time.time;
            GameServerId = SimpleIdGeneratorUtil.GenerateId();
            LoginResponse = response;
            ClientSessionId = clientSessionId;
            SessionToken = sessionToken;
            GameLiftPlayerSession = gameLiftPlayerSession;
            ClientApplicationPlatform = clientApplicationPlatform;
            ClientGameVersion = clientGameVersion;
            ClientUDID = clientUdid;

            // Registration comes before the meta state and the name are filled in, so right after
            // this call the registered controller has no PlayerName or PlayerId yet.
            ServerPlayerManager.RegisterPlayer(SessionToken, this);

            if (!IsBot && response.Items == null)
            {
                Debug.LogErrorFormat("Armory Items for player {0} is null!", PlayerName);
            }
            // Built even when Items is null; for humans that case is only logged.
            PlayerMetaStateManager = new PlayerMetaStateManager(response.Items, null, response.PlayerData, null);

            PlayerId = response.PlayerId;
            PublicId = response.PublicId;
            PlayerName = RTLHelper.ReverseIfRTL(response.Name);

            // Bots are marked logged in right here, while humans are marked by
            // FinalizeClientLogin. Only humans get progress trackers, and their rank and arena are
            // read from PlayerData, so a null PlayerData would throw for humans only.
            if (IsBot)
            {
                IsLoggedIn = true;
                PlayerLoggedIn.SafeInvoke(this);
            } else
            {
                PlayerSessionProgressTracker = new PlayerSessionProgressTracker(SessionToken, this);
                PlayerScoreSessionProgressTracker = new PlayerSessionProgressTracker(SessionToken, this, false);
                PlayerRank = response.PlayerData.Rank;
                PlayerArena = response.PlayerData.Arena;
            }

            _serverControllerLoggedIn = true;
        }

        [Server]
        private void ShowUnitSelectionToClient()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerServer::ShowUnitSelectionToClient()' called on client");
                return;
            }
            // Passes false, while CmdChangeUnit passes true when it reopens selection after a
            // kill.
            UnitSelectionControllerServer.TryShowUnitSelectionToClient(false);
        }

        [Server]
        public void OverrideForBot(string newToken)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerServer::OverrideForBot(System.String)' called on client");
                return;
            }
            // Only bot controllers can be moved to a new session token; the old token is
            // unregistered before the new one is registered so the manager never holds both.
            if (!IsBot)
            {
                Debug.LogWarning("Tried to override session token for non-bot controller!");
                return;
            }

            Debug.Log("Overriding session token for player");
            ServerPlayerManager.UnregisterPlayer(SessionToken);

            SessionToken = newToken;
            // PlayerId is set to the token as well, so after a takeover the two match.
            PlayerId = newToken;

            ServerPlayerManager.RegisterPlayer(newToken, this);

            IsBotTakeOver = true;
        }

        [Server]
        public void DataUpdated(InternalLoginResponse response)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerServer::DataUpdated(Assets.Scripts.Networking.Meta.Responses.InternalLoginResponse)' called on client");
                return;
            }

            // Null items are logged but still replace the meta state, so any later armory lookup
            // sees the new, empty data.
            if (response.Items == null)
            {
                Debug.LogErrorFormat("Armory Items updated for player {0} to null! ({1})", PlayerName, !IsBot ? "HUMAN" : "BOT");
            }
            PlayerMetaStateManager = new PlayerMetaStateManager(response.Items, null, response.PlayerData, null);
        }

        [Server]
        public void UpdatePlayerData(PlayerData playerData)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerServer::UpdatePlayerData(Assets.Scripts.Networking.Meta.Objects.PlayerData)' called on client");
                return;
            }
            // Unlike DataUpdated, this updates the existing meta state in place, so it needs
            // LoggedIn to have created one first.
            PlayerMetaStateManager.UpdatePlayerData(playerData);
        }

        [Server]
        private IEnumerator CheckForIdleKick()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Collections.IEnumerator Assets.Scripts.Player.Controller.PlayerControllerServer::CheckForIdleKick()' called on client");
                yield break;
            }
            // Checks once per second. Deadlines only run out while a human has a living unit in a
            // running game outside unit selection; at all other times they are pushed forward.
            while (true)
            {
                if (!IsBot)
                {
                    // Example: selection started at t=40 with the 30 s default, so the first check
                    // at or after t=70 disconnects the player. This branch does not stop the loop.
                    if (_maxUnitSelectionIdleTime > 0 && UnitSelectionControllerServer.IsChoosingUnit &&
                        (Time.time >= UnitSelectionControllerServer.TimeStartedChoosingUnit + _maxUnitSelectionIdleTime))
                    {
                        Debug.LogFormat("Disconnected player {0} for being idle in unit selection in maximum allowed time.", PlayerName);
                        ForceDisconnection(ForcedDisconnectionType.Idle);
                    }

                    if (Unit == null || !Unit.Damageable.IsAlive || CobraStateMachine.Instance.GameState != GameStateType.Running || UnitSelectionControllerServer.IsChoosingUnit)
                    {
                        _idleDisconnectTime = Time.time + _maxIdleTime;
                        // DisconnectTimeout is in milliseconds; 5000 ms gives a deadline 5 s
                        // ahead.
                        _noInputReceivedDisconnectionTime = Time.time + (float) NetworkManager.singleton.connectionConfig.DisconnectTimeout / 1000;
                    } else
                    {
                        // The no-input deadline is checked before the idle one, so a player with
                        // neither input nor activity is disconnected as NoInputReceived, and
                        // either kick ends the coroutine.
                        if (Time.time >= _noInputReceivedDisconnectionTime)
                        {
                            Debug.LogFormat("Disconnected player {0} after not receiving input messages in allowed time.", PlayerName);
                            ForceDisconnection(ForcedDisconnectionType.NoInputReceived);
                            break;
                        }
                        // A _maxIdleTime of 0 turns off only the idle kick; the no-input kick
                        // still applies.
                        if (_maxIdleTime > 0 && Time.time >= _idleDisconnectTime)
                        {
                            Debug.LogFormat("Disconnected player {0} for being idle in maximum allowed time.", PlayerName);
                            ForceDisconnection(ForcedDisconnectionType.Idle);
                            break;
                        }
                    }
                }
                yield return new WaitForSeconds(1f);
            }
        }

        [Server]
        public void DisableInputHandling(float timePeriod)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerServer::DisableInputHandling(System.Single)' called on client");
                return;
            }
            // Zero or negative periods are ignored, so a call cannot cut short a lock that is
            // still running.
            if (timePeriod <= 0f)
            {
                return;
            }

            // The lock is replaced, not added to: a 0.2 s call during a 1 s lock leaves 0.2 s.
            InputDisableTime = timePeriod;
        }

        [Server]
        public IPromise<BaseUnit> SpawnUnit(UnitEquippedItems selectedUnitData, Vector3? position = null)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'RSG.IPromise`1<BaseUnit> Assets.Scripts.Player.Controller.PlayerControllerServer::SpawnUnit(Assets.Scripts.Networking.Meta.Objects.UnitEquippedItems,System.Nullable`1<UnityEngine.Vector3>)' called on client");
                return default(IPromise<BaseUnit>);
            }
            var promise = new Promise<BaseUnit>();

            // Input is locked first, so the client cannot act during the spawn frame and the short
            // time after it.
            DisableInputHandling(_respawnInputLockDuration);

            var unit = UnitSpawnUtil.SpawnUnitPrefab(selectedUnitData.UnitType, position,
                                                     selectedUnitData,
                                                     PlayerName, GameServerId);

            // Example: an army unit of a bot named Ann gets the name "<Type>-Bot (Ann)", and a
            // human's unit has no "-Bot" part.
            unit.name = string.Format("{0}{1} ({2})", unit.Type, !IsBot ? string.Empty : "-Bot", unit.PlayerName);

            AssociateUnit(unit, true);

            var shouldDelaySpawn = false;
            // Read and cleared here, so only the first spawn after OnStartServer, or after outside
            // code sets the flag true again, sends a delayed effect.
            if (IsFirstSpawnInRound)
            {
                IsFirstSpawnInRound = false;
                shouldDelaySpawn = true;
            }

            if (selectedUnitData.UnitType.IsMonsterUnitType())
            {
                MonsterSpawnManager.Instance.RegisterMonsterSpawn(this);
            }

            // Register damage events
            unit.Damageable.Died += (a) =>
            {
                // Unity's overloaded bool on the component is false once this controller has been
                // destroyed, so a unit that dies after its owner is gone is ignored.
                if (!this || !gameObject.activeSelf)
                {
                    return;
                }

                // A respawn prompt goes only to a ready human client whose army unit died during a
                // running game; the flag passed is false while mounting or after a suicide.
                if (!IsBot && connectionToClient != null && connectionToClient.isReady &&
                    unit.Type.IsArmyUnitType() && CobraStateMachine.Instance.GameState == GameStateType.Running)
                {
                    OwningProxy.CallTargetShowRespawn(connectionToClient,
                                                      !ClientController.NetworkMountableUnitControls.IsMounting && !unit.Damageable.DidSuicide,
                                                      MonoSingleton<GlobalConfigManager>.instance.PlayerRespawnTime);
                }

                LastUnitDiedTime = Time.time;
                // Only army units are destroyed by UnitDiedHandler; other units stay, but their
                // death still resets the idle deadlines there.
                StartCoroutine(UnitDiedHandler(unit, unit.Type.IsArmyUnitType()));
            };

            // Wait for a frame for all components to initialize their stuff
            PromiseUtils.WaitForEndOfFrame().Done(() => {
                RegisterAbilities(unit, selectedUnitData);

                var remoteNetworkedUnit = unit.GetComponentInChildren<RemoteNetworkedUnit>();
                if (remoteNetworkedUnit)
                {
                    remoteNetworkedUnit.CallRpcActivateSpawnEffect(shouldDelaySpawn);
                }

                // Passes the Unit property, which AssociateUnit has set, rather than the local
                // unit.
                UnitSpawned.SafeInvoke(this, Unit);
                promise.Resolve(unit);
            });

            return promise;
        }

        private void RegisterAbilities(BaseUnit unit, UnitEquippedItems selectedUnitData)
        {
            if (selectedUnitData == null)
            {
                Debug.LogErrorFormat("Unit {0} has null selectedUnitData!", unit.name);
                return;
            }
            var unitDynamicAbilityMetadatas =
                DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(unit.Type);
            if (unitDynamicAbilityMetadatas == null)
            {
                Debug.LogErrorFormat("Got null abilities for unit type {0}!", unit.Type);
                return;
            }
            // Handles exactly three ability slots, 0 to 2. An empty slot is filled with that
            // slot's default metadata entry (Index 0) if one exists, and is otherwise skipped.
            for (int abilityIndex = 0; abilityIndex < 3; abilityIndex++)
            {
                if (selectedUnitData[abilityIndex] == AbilityType.None)
                {
                    var passiveDefaultAbility = unitDynamicAbilityMetadatas.FirstOrDefault(
                        metadata => metadata.Slot == abilityIndex && metadata.Index == 0);
                    if (passiveDefaultAbility != null)
                    {
                        // Writes into the caller's UnitEquippedItems, so the object passed to
                        // SpawnUnit holds the filled default afterwards.
                        selectedUnitData[abilityIndex] = passiveDefaultAbility.Id;
                    } else
                    {
                        continue;
                    }
                }

                int abilityLevel;
                // Bots use the arena's bot parameters, falling back to level 1; dev mode without a
                // bot uses level 1; humans use their armory level, and level 1 for abilities
                // missing from the armory.
                if (IsBot || StaticConfigurationManager.GameServerConfiguration.DevMode)
                {
                    if (BotController != null)
                    {
                        var botParameters = AiTools.GetBotParameters(unit.Type, PlayerArena);
                        if (botParameters == null)
                        {
                            Debug.LogErrorFormat("Got null bot parameters for type {0} arena {1} - falling back to level 1", unit.Type, PlayerArena);
                            abilityLevel = 1;
                        } else
                        {
                            abilityLevel = botParameters.AbilityLevels;
                        }
                    } else
                    {
                        abilityLevel = 1;
                    }
                } else
                {
                    // Needs PlayerMetaStateManager, which LoggedIn creates, so a human must be
                    // logged in before spawning.
                    var armoryItem = PlayerMetaStateManager.GetArmoryItemDataById(selectedUnitData[abilityIndex]);
                    if (armoryItem == null)
                    {
                        var metadata = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(selectedUnitData[abilityIndex]);
                        if (null == metadata || !metadata.IsBuiltin)
                        {
                            if (StaticConfigurationManager.GameServerConfiguration.ValidateAbilities)
                            {
                                Debug.LogWarningFormat("Player spawned unit {0} with {1}, but GetArmoryItemDataById is null!", unit.Type,
                                    selectedUnitData[abilityIndex]);
                            }
                        }
                        abilityLevel = 1;
                        
                    } else
                    {
                        abilityLevel = armoryItem.Level;
                    }
                }
                unit.Abilities.RegisterAbility(selectedUnitData[abilityIndex], abilityLevel);
            }

            // Counted after the loop has run, as the entries in Abilities that are not None.
            var mutationsCount = selectedUnitData.Abilities.Count(ability => ability != AbilityType.None);
            unit.Abilities.SetAbilityCount(mutationsCount);
            // Called last, after every slot and the ability count have been set.
            unit.Abilities.MarkAllAbilitiesRegistered();
        }

        [Server]
        public void Disconnect()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerServer::Disconnect()' called on client");
                return;
            }
            if (Unit != null)
            {
                Unit.Damageable.Kill(false);
                // The unit is killed at once but its object is destroyed only after the respawn
                // time, the same delay UnitDiedHandler uses.
                Destroy(Unit.gameObject, MonoSingleton<GlobalConfigManager>.instance.PlayerRespawnTime);
            }

            Disconnected.SafeInvoke(this);
        }

        [Server]
        private void SendUnitIdMessage(bool isReconnection = false)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerServer::SendUnitIdMessage(System.Boolean)' called on client");
                return;
            }
            // Needs Unit and connectionToClient to be set; both callers run it only for human
            // players, after AssociateUnit or when a living unit reconnects.
            var unitNetId = Unit.netId.Value;

            // Sent on a fixed message type and channel; a reconnect resends the same message with
            // isReconnection set.
            connectionToClient.SendByChannel((short) 49, new UnitSpawnedMessage(unitNetId)
            {
                isReconnection = isReconnection
            }, 4);
        }

        [Server]
        public override void OnStartServer()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerServer::OnStartServer()' called on client");
                return;
            }
            base.OnStartServer();
            // Reset per server start so no earlier death time is carried over and the next spawn
            // counts as the first in the round.
            LastUnitDiedTime = float.MinValue;
            IsFirstSpawnInRound = true;
        }

        public void FlagControllerForReconnection()
        {
            // Set before a controller is torn down during reconnection, so OnDestroy does not log
            // the registered-while-destroyed error.
            IsReconnecting = true;
        }

        public void FinalizeClientLogin()
        {
            // A second finalize call for a logged-in player is treated as the end of a
            // reconnection.
            if (IsLoggedIn)
            {
                Reconnected();
                return;
            }

            // Waits up to 5 s for LoggedIn to set _serverControllerLoggedIn. Both deadlines are
            // set before the coroutine starts, so its first check does not see them as expired.
            PromiseUtils.WaitForCondition(() => _serverControllerLoggedIn, 5f).Done(() => {
                // Disable disconnection for locally connected players or for bots
                if (!hasAuthority && StaticConfigurationManager.GameServerConfiguration.DisconnectIdlePlayers)
                {
                    _idleDisconnectTime = Time.time + _maxIdleTime;
                    _noInputReceivedDisconnectionTime = Time.time +
                                                        (float) NetworkManager.singleton.connectionConfig.DisconnectTimeout /
                                                        1000;
                    StartCoroutine(CheckForIdleKick());
                }

                // For humans this is the point where IsLoggedIn becomes true and PlayerLoggedIn is
                // raised, after LoggedIn has already run.
                IsLoggedIn = true;
                PlayerLoggedIn.SafeInvoke(this);
                ShowUnitSelectionToClient();
                Debug.LogFormat("Client controller created, client successfully logged in! PlayerName: {0}", PlayerName);
            });
        }

        private void GeneralInputReceived()
        {
            _noInputReceivedDisconnectionTime = Time.time +
                                                (float) NetworkManager.singleton.connectionConfig.DisconnectTimeout / 1000;
            // Any good input resets the bad-input counter, so the tolerance applies to an unbroken
            // run of bad inputs.
            _badInputCounter = 0;
        }

        private void NoneIdleInputReceived()
        {
            GeneralInputReceived();
            // Non-idle input pushes both deadlines forward; general input pushes only the no-input
            // one, so a player who only sends general input can still be kicked for idling.
            _idleDisconnectTime = Time.time + _maxIdleTime;
        }

        [Server]
        public void LogInputEvent(InputEventType inputEvent)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerControllerServer::LogInputEvent(Assets.Scripts.Types.InputEventType)' called on client");
                return;
            }
            switch (inputEvent)
            {
                case InputEventType.GeneralInputReceived:
                    GeneralInputReceived();
                    break;
                case InputEventType.NoneIdleInputReceived:
                    NoneIdleInputReceived();
                    break;
                case InputEventType.BadInputReceived:
                    _badInputCounter++;
                    // With the default tolerance of 20, the 21st bad input in a row disconnects;
                    // further bad inputs call ForceDisconnection again, which returns early once
                    // the connection is gone.
                    if (_badInputCounter > _maxBadInputTolerance)
                    {
                        Debug.LogFormat("Received more than {0} consecutive bad inputs from player {1}, disconnecting.",
                            _maxBadInputTolerance, PlayerName);
                        ForceDisconnection(ForcedDisconnectionType.BadInputReceived);
                    }
                    break;
                default:
                    // An event type without a case here throws.
                    throw new ArgumentOutOfRangeException("inputEvent", inputEvent, null);
            }
        }

        [Server]
        private IEnumerator UnitDiedHandler(BaseUnit diedUnit, bool shouldDestroy)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Collections.IEnumerator Assets.Scripts.Player.Controller.PlayerControllerServer::UnitDiedHandler(BaseUnit,System.Boolean)' called on client");
                yield break;
            }
            // Gives the player twice the respawn time before either kick; with a 5 s respawn time
            // both deadlines become now plus 10 s.
            _noInputReceivedDisconnectionTime = _idleDisconnectTime = Time.time + MonoSingleton<GlobalConfigManager>.instance.PlayerRespawnTime * 2;
            if (!shouldDestroy)
            {
                // Don't remove unit if shouldn't destroy
                yield break;
            }

            // A suicided unit is removed at once; other units stay for the respawn time so the
            // death can be seen, and are then removed unless something else has destroyed them
            // already.
            if (diedUnit.Damageable.DidSuicide)
            {
                NetworkServer.Destroy(diedUnit.gameObject);
            } else
            {
                yield return new WaitForSeconds(MonoSingleton<GlobalConfigManager>.instance.PlayerRespawnTime);
                // Verify unit wasn't already destroyed, then remove it from game
                if (diedUnit != null)
                {
                    NetworkServer.Destroy(diedUnit.gameObject);
                }
            }
        }

        private void FixedUpdate()
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so the lock counts
            // down by one physics step per call.
            InputDisableTime -= Time.deltaTime;
        }

        private void OnDestroy()
        {
            // Only the instance events are cleared; the static PlayerLoggedIn and
            // PlayerReconnected keep their listeners.
            UnitSpawned = null;
            Disconnected = null;

            if (PlayerSessionProgressTracker != null)
            {
                PlayerSessionProgressTracker.Dispose();
            }

            if (PlayerScoreSessionProgressTracker != null)
            {
                PlayerScoreSessionProgressTracker.Dispose();
            }

            // Unregister controller when destroyed
            if (!SessionToken.IsNullOrEmpty() && ServerPlayerManager.IsPlayerRegisteredWithSessionToken(SessionToken))
            {
                if (!IsReconnecting)
                {
                    Debug.LogErrorFormat("[CRITICAL] Player controller destroyed ({0} - {1}) while still registered in ServerPlayerManager!!!",
                    PlayerId, SessionToken);
                }
                ServerPlayerManager.UnregisterPlayer(SessionToken);
            }
        }
    }
}
