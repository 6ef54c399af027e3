/*
 * Drives the in-game HUD: shows and hides the loading, death, waiting, name selection and popup
 * screens, and fades the HUD and root canvas groups in response to events. InternalInit caches the
 * root CanvasGroup and subscribes to game state changes. Start subscribes to realtime messages
 * and, when an armory UI exists, to its selection and visibility events. InternalOnDestroy removes
 * all of these subscriptions. Game state changes only affect the HUD on clients, armory selections
 * go to the local player's unit selection controller, and realtime messages open squad invite
 * popups or connect to a matchmade game server.
 */
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Social;
using Assets.Scripts.StateMachine;
using Assets.Scripts.UI.MiniMap;
using UnityEngine;
using UnityEngine.UI;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using Assets.Scripts.Units;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Utils;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.UI;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Types;
using Assets.Scripts.Social.Data.Types;
using UI.Game;
using Assets.Scripts.Social.Data;

/// <summary>
/// Serves as the entry point for all UI related work in the game.
/// This is the only solitary class responsible for interactions between UI objects in the scene and changing their state.
/// This approach allows us to focus on UI changes in the easiest-to-follow place.
/// </summary>
public class GameUIManager : MonoSingleton<GameUIManager>
{
    #region Members
    /// <summary>
    /// PlayerPrefs key shared by GetName and SaveName. GetName returns DEFAULT_NICKNAME when
    /// nothing has been saved under it.
    /// </summary>
    private const string NICKNAME_KEY = "Nickname";
    private const string DEFAULT_NICKNAME = "Noob";
    private const string ENTER_NAME_TEXT = "ENTER USERNAME";

    #region Unity Inspector Variables
    [SerializeField]
    private NetworkUI _nameSelectionScreen;
    [SerializeField]
    private RespawnUI _deathScreen;
    [SerializeField]
    private GameObject _waitingForPlayersScreen;

    [SerializeField]
    private Transform _unitCanvasContainer;

    [SerializeField]
    private LoadingUI _loadingScreen;

    [SerializeField]
    private Text _versionText;

    [SerializeField]
    private Canvas _joystickCanvas;

    [SerializeField]
    private MiniMapUi _miniMapUi;
    [SerializeField]
    private GameObject _returnToLobbyButtonContainer;
    [SerializeField]
    private SuicideButton _suicideButton;
    [SerializeField]
    private InGameAnnouncement _inGameAnnouncement;
    [SerializeField]
    private InGameSquadInvitePopup _inGameSquadInvitePopup;
    [SerializeField]
    private CanvasGroup _hudContainer;
    [SerializeField]
    private CityDestructionProgressUI _cityDestructionProgressUi;
    [SerializeField]
    private GameObject _lootGoblinSpawnedPopup;
    [SerializeField, Tooltip("Handles all object animations from point A to B")]
    private FromToAnimationsManager _fromToAnimationsManager;
    #endregion

    // active ui screen
    private NetworkUI _networkUi;
    /// <summary>
    /// The root object's CanvasGroup, cached in InternalInit. SetActive fades the whole UI through
    /// it, separately from the HUD container's own group.
    /// </summary>
    private CanvasGroup _canvasGroup;
    #endregion

    #region Properties
    /// <summary>
    /// Returns the active network UI rather than the serialized name selection screen. It is null
    /// unless InternalInit found no login response and assigned the screen.
    /// </summary>
    public NetworkUI NameSelectionScreen { get { return _networkUi; } }
    public MiniMapUi MiniMapUi { get { return _miniMapUi; } }
    public InGameAnnouncement InGameAnnouncement { get { return _inGameAnnouncement; } }
    public LoadingUI LoadingScreen { get { return _loadingScreen; } }
    public Transform UnitCanvasContainer { get { return _unitCanvasContainer; } }
    public CityDestructionProgressUI CityDestructionProgressUi { get { return _cityDestructionProgressUi; } }
    public FromToAnimationsManager FromToAnimationsManager { get { return _fromToAnimationsManager; } }
    #endregion

    #region Unity events
    void Start()
    {
        RealtimeMessageManager.RealtimeMessageReceived += OnRealtimeMessageReceived;

        SetVersion();

        // Subscribes here rather than in InternalInit. If no armory UI instance exists at this
        // point, none of its events are hooked.
        SubscribeToArmoryUiManager();
    }
    #endregion

    /// <summary>
    /// Exits the running game and returns to the lobby
    /// </summary>
    public void ReturnToLobby()
    {
        // In unit preview the preview is closed directly, with no confirmation and no scene
        // change.
        if (GameManager.ClientState == ClientStateType.UnitPreview)
        {
            UnitPreviewManager.Close();
            return;
        }
        
        // The popup closes on a background click. Only a yes answer loads the Preloader scene; a
        // no leaves the game running.
        BasicTextPopupRequest computeRentalUpgradeConfirmationRequest = new BasicTextPopupRequest("Are you sure?", "Do you wish to return to lobby?", PopupButtonType.YesNo, "ReturnToLobbyFromGame")
        {
            BackgroundClickCloses = true,
            YesNoClickedCallback = (popupRequest, didClickYes) =>
            {
                if (!didClickYes)
                {
                    return;
                }

                Scenes.LoadScene(Types.CobraSceneType.Preloader);
            }
        };
        
        PopupManager.ShowPopup(computeRentalUpgradeConfirmationRequest);
    }

    #region State changes
    private void OnGameStateChanged(GameStateType gameStateType)
    {
        // we are in the server, no need to show anything
        if (!WelrenexNetworkManager.IsClient)
        {
            // Server instances return here, so HUD alpha and the loading screen only change on
            // clients.
            return;
        }

        SetHUDVisibility(gameStateType);

        if (gameStateType == GameStateType.RestartRound)
        {
            ShowLoading();
        }
    }

    private void SetHUDVisibility(GameStateType gameStateType)
    {
        // The HUD is fully visible only while the game is Running. Every other state hides it
        // through alpha rather than by deactivating objects.
        _hudContainer.alpha = gameStateType == GameStateType.Running ? 1f : 0f;
    }

    #endregion

    #region RealtimeConnection Events
    private void OnRealtimeMessageReceived(RealtimeMessage realtimeMessage)
    {
        switch (realtimeMessage.Type)
        {
            case RealtimeMessageType.Squad:
                // An invite opens the popup with the inviter's name, public id and timeout, and a
                // cancel closes it. Other squad reasons are ignored.
                if (realtimeMessage.SquadMessage.Reason == RealtimeSquadDataType.Invite)
                {
                    ShowInGameSquadInvitePopup(realtimeMessage.SquadMessage.Name, realtimeMessage.SquadMessage.PublicId, realtimeMessage.SquadMessage.Timeout);
                }
                else if (realtimeMessage.SquadMessage.Reason == RealtimeSquadDataType.Cancel)
                {
                    _inGameSquadInvitePopup.Close();
                }
                break;

            case RealtimeMessageType.Matchmake:
                MatchmakeData matchmakeData = realtimeMessage.Matchmake;
                // A matchmake result passes the server address, port and both session ids straight
                // to the network manager to join the game server. Other message types fall through
                // the switch untouched.
                WelrenexNetworkManager.ConnectToGameServer(matchmakeData.ServerUrl, matchmakeData.Port, matchmakeData.GameSessionId, matchmakeData.PlayerSessionId);
                break;
        }
    }
    #endregion

    private void SubscribeToArmoryUiManager()
    {
        if (ArmoryUiManager.instance == null)
        {
            return;
        }

        ArmoryUiManager.VisibilityChanged += OnUnitSelectionVisibilityChanged;
        ArmoryUiManager.instance.UnitSelected += OnUnitSelected;
        ArmoryUiManager.instance.SelectedUnitTypeChanged += OnSelectedUnitTypeChanged;
    }

    private void OnSelectedUnitTypeChanged(UnitType unitType, UnitEquippedItems unitEquippedItems)
    {
        // While the player is browsing, only monster unit types override the local player's
        // current selection; army types are ignored here.
        if (!unitType.IsMonsterUnitType())
        {
            return;
        }

        PlayerControllerClient playerControllerClient = PlayerControllerClient.Me;
        if (!playerControllerClient)
        {
            Debug.LogError("No local player controller found!");
            return;
        }

        playerControllerClient.UnitSelectionControllerClient.OverrideSelectedUnit(unitType, unitEquippedItems);
    }

    private void OnUnitSelected(UnitType unitType, UnitEquippedItems unitEquippedItems)
    {
        PlayerControllerClient playerControllerClient = PlayerControllerClient.Me;
        if (!playerControllerClient)
        {
            Debug.LogError("No local player controller found!");
            return;
        }

        
        // The armory is hidden before the selection is sent to the local player's controller.
        ArmoryUiManager.instance.Hide();
        playerControllerClient.UnitSelectionControllerClient.SelectUnit(unitType, unitEquippedItems);
    }

    private void OnUnitSelectionVisibilityChanged(bool isUnitSelectionVisible)
    {
        // Skipped when no state machine exists or the round is over. Otherwise the UI fades out
        // while unit selection is visible and fades back in when it closes.
        if (CobraStateMachine.Instance == null || CobraStateMachine.Instance.GameState == GameStateType.RoundOver)
        {
            return;
        }
        SetActive(!isUnitSelectionVisible);

    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ReturnToLobby();
        }
    }
    public void SetVersion()
    {
        var configManager = new ConfigurationManager(ConfigurationSettings.Instance.Data);
        var configuration = configManager.GetConfiguration<ClientConfiguration>();

        // ClientConfiguration's FullVersionInformation flag chooses between the full version
        // string and the bundle version.
        _versionText.text = configuration.FullVersionInformation ? VersionUtil.GetFullVersion() : VersionUtil.GetBundleVersion();
    }

    public void ShowLoading()
    {
        _loadingScreen.SetActive(true);
    }

    public void HideLoading()
    {
        _loadingScreen.SetActive(false);
    }

    public void ShowRespawn(int time)
    {
        _deathScreen.StartCountdown(time);
    }

    public void HideRespawn()
    {
        _deathScreen.StopCountdown();
    }

    public void HideNetworkUi()
    {
        // Null when InternalInit did not assign a screen, in which case there is nothing to hide.
        if (_networkUi == null)
        {
            return;
        }

        _networkUi.gameObject.SetActive(false);
    }

    public string GetName()
    {
        return PlayerPrefs.GetString(NICKNAME_KEY, DEFAULT_NICKNAME);
    }

    public void ShowWaitingForPlayers()
    {
        _waitingForPlayersScreen.SetActive(true);
    }

    public void HideWaitingForPlayers()
    {
        _waitingForPlayersScreen.SetActive(false);
    }

    public void SetLootGoblinSpawnedPopup(bool state)
    {
        _lootGoblinSpawnedPopup.SetActive(state);
    }

    public void SetMiniMap(bool isVisible)
    {
        _miniMapUi.SetVisibility(isVisible);
    }

    public void SetSuicideButton(bool isVisible)
    {
        _suicideButton.SetShouldDisplay(isVisible);
    }

    public void SetReturnToLobbyButton(bool isVisible)
    {
        _returnToLobbyButtonContainer.SetActive(isVisible);
    }

    private void ShowInGameSquadInvitePopup(string playerName, string playerId, float timeout)
    {
        _inGameSquadInvitePopup.Show(playerName, playerId, timeout);
    }

    public void SetActive(bool isActive)
    {
        // Changes only the alpha of the root canvas group; the objects stay active.
        _canvasGroup.alpha = isActive ? 1f : 0f;
        Debug.LogFormat("UI canvas state: {0}.", isActive);
    }

    void SaveName(string username)
    {
        PlayerPrefs.SetString(NICKNAME_KEY, username);
        // Save writes the nickname to disk right away instead of leaving it to PlayerPrefs' write
        // on application quit.
        PlayerPrefs.Save();
    }

    #region Mono Singleton
    protected override void InternalInit()
    {
        _canvasGroup = transform.root.GetComponent<CanvasGroup>();
        CobraStateMachine.GameStateChanged += OnGameStateChanged;

        // With no login response yet, the loading screen is hidden and the name selection screen
        // becomes the active network UI.
        if (MetaServerWrapper.LoginResponse == null)
        {
            HideLoading();
            _networkUi = _nameSelectionScreen;
            _networkUi.gameObject.SetActive(true);
        }
    }

    protected override void InternalOnDestroy()
    {
        // The static visibility event is removed unconditionally. The instance events can only be
        // removed if the armory instance still exists.
        ArmoryUiManager.VisibilityChanged -= OnUnitSelectionVisibilityChanged;

        if (ArmoryUiManager.instance != null)
        {
            ArmoryUiManager.instance.UnitSelected -= OnUnitSelected;
            ArmoryUiManager.instance.SelectedUnitTypeChanged -= OnSelectedUnitTypeChanged;
        }
        
        // remove events
        CobraStateMachine.GameStateChanged -= OnGameStateChanged;
        RealtimeMessageManager.RealtimeMessageReceived -= OnRealtimeMessageReceived;
    }
    #endregion
}
