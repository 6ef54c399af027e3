using System;
using System.Collections;
using System.IO;
using Assets.Scripts.Analytics;
using Assets.Scripts.Configurations;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using MideRel;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using MideRel.ServerComms.GameServerComms;
using MideRel.Utils;
using Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PreloaderFlow : MonoBehaviour
{
#if ENABLE_SRDEBUGGER
                private const string SRDEBUGGER_GAMEOBJECT_NAME = "SRDebugger";
#endif
    #region Inspector members
    [SerializeField] private Text _statusText;
    [SerializeField] private CanvasGroup _canvasGroup;
    [Header("Progress Slider")] [SerializeField] [Tooltip("The progress loader slider component")] private Slider _progressLoaderSlider;
    [Tooltip("The progress loader text component")] [SerializeField] private Text _progressPercentageText;
    #endregion

    #region Private members
    private const string CLIENT_MESSAGE_PLAYER_PREF_KEY = "ClientMessage";
    private const string CLIENT_MESSAGE_TITLE = "Message from HQ";
    private const string API_OVERRIDE_FILE = "api.txt";

    private string _clientMessage;
    private Coroutine _pushWaitCoroutine;
    #endregion
    
    private AsyncOperation _asyncOperation;

    public delegate void PreloaderFlowDelegate(string sessionGuid, PreloaderFlowStepType currentStep, float timeSincePreloaderStartup, float timeSincePreviousStep);

    public static event PreloaderFlowDelegate PreloaderFlowEvent;
    public static event PreloaderFlowDelegate PreloaderExitEvent;

    private float _startupTime;
    private float _currentStepStartTime;
    private string _preloaderSessionGuid;
    private PreloaderFlowStepType _lastKnownStep;
    private bool _didStart;

    private void OnApplicationPause(bool pause)
    {
        if (!_didStart)
        {
            return;
        }
            
        if (!pause)
        {
            LogFlowEvent(PreloaderFlowStepType.ReturnedToPreloader);
        }
        else
        {
            RaiseFlowEvent(PreloaderExitEvent, _lastKnownStep);
        }
    }

    private void LogFlowEvent(PreloaderFlowStepType stepType)
    {
        if (PreloaderFlowEvent != null)
        {
            RaiseFlowEvent(PreloaderFlowEvent, stepType);
        }

        _lastKnownStep = stepType;
        _currentStepStartTime = Time.realtimeSinceStartup;
    }

    private void RaiseFlowEvent(PreloaderFlowDelegate onPreloaderFlowEvent, PreloaderFlowStepType stepType)
    {
        if (onPreloaderFlowEvent == null)
        {
            return;
        }
        
        var timeSinceStartup = Time.realtimeSinceStartup - _startupTime;
        var timeSinceLastStep = Time.realtimeSinceStartup - _currentStepStartTime;

        onPreloaderFlowEvent(_preloaderSessionGuid, stepType, timeSinceStartup, timeSinceLastStep);
    }

    private void Start()
    {
        _didStart = true;
    }

    private void Awake()
    {
        _preloaderSessionGuid = Guid.NewGuid().ToString();
        _currentStepStartTime = _startupTime = Time.realtimeSinceStartup;
        
        ClientAnalyticsManager.Init(); 
        LogFlowEvent(PreloaderFlowStepType.GameStart);
            
        Application.targetFrameRate = 60;
        GameManager.ClientState = Assets.Scripts.Types.ClientStateType.Regular;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        PromiseUtils.ListenToUnhandledPromiseExceptions();

        JBMonoHelper.HelperGameObject.StartCoroutine(DynamicAbilityMetadataManager.InitData());
        InfraClientLoggingManager.Initialize();
        NotificationManager.Initialize();
        
        var args = Environment.GetCommandLineArgs();
        var isTestEnv = false;
        if(args != null)
        {
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "-t")
                {
                    Debug.Log("Type Argument: " + args[i + 1]);
                    isTestEnv = true;
                }
                
                if (args[i] == "-g")
                {
                    Debug.Log("Gamelift Enabled - Port: " + args[i + 1]);
                    var configurationManager = new ConfigurationManager(ConfigurationSettings.Instance.Data);
                    if (configurationManager == null)
                        Debug.LogWarning("Config manager is null!");
                    else if (configurationManager.GetConfiguration<SharedConfiguration>() == null)
                        Debug.LogWarning("Shared Configuration is null!");
                    else
                        configurationManager.GetConfiguration<SharedConfiguration>().GameLiftEnabled = true;

                    WelrenexNetworkManager.GameliftPort = int.Parse(args[i + 1]);
                    CheckApiOverride();
                }
            }
        }

        if (isTestEnv)
            SceneManager.LoadScene(2);
        else
            ClientStartup();
    }

    private void ClientStartup()
    {
        SceneUtil.TryLoadSceneAdditive(Scenes.Type.TouchTrap, true);

#if ENABLE_SRDEBUGGER
        if (StaticConfigurationManager.ClientConfiguration.SRDebuggerEnabled)
        {
            SRDebug.Init();
        }
#endif
        LogFlowEvent(PreloaderFlowStepType.LoadPreloaderData);
        
        PreloaderData.LoadData().Done(data =>
        {
            if (data.IsMaintaneceMode)
            {
                ShowMaintanenceMode();
            }
            else
            {
                LogFlowEvent(PreloaderFlowStepType.LoggingIn);
                Login();
            }
        });
    }

    private static void ShowMaintanenceMode()
    {
        var popupRequest = new BasicTextPopupRequest("Game under maintenance",
            "We are currently updating the game, please try again later!",
            PopupButtonType.None, "MaintenanceMode")
        {
            BackgroundClickCloses = false,
            BodyClickCloses = false,
            HasCloseButton = false
        };
        
        PopupManager.ShowPopup(popupRequest);
    }

    private void Login()
    {
        MetaServerWrapper.Login(NotificationManager.DeviceToken, LoginCallback);
    }

    private IEnumerator WaitForPushToken()
    {
        yield return null; //Wait a frame so callback could be raised if push token is already ready
        NotificationManager.OnInitialized -= OnNotificationManagerInitialized;
        MetaServerWrapper.Login(NotificationManager.DeviceToken, LoginCallback);
    }


    private void OnNotificationManagerInitialized(string pushToken)
    {
        if (_pushWaitCoroutine != null)
        {
            StopCoroutine(_pushWaitCoroutine);
            _pushWaitCoroutine = null;
        }
        NotificationManager.OnInitialized -= OnNotificationManagerInitialized;
        MetaServerWrapper.Login(pushToken, LoginCallback);
    }
    
    private void LoginCallback(Response<LoginResponse> response)
    {
        if (!response.IsOk)
        {
            LogFlowEvent(PreloaderFlowStepType.LogInFail);
            HandleBadHttpResponse(response);
            return;
        }
        
        if (!response.ResponseData.IsOk)
        {
            LogFlowEvent(PreloaderFlowStepType.LogInFail);
            HandleBadGameServerResponse(response);
            return;
        }
        LogFlowEvent(PreloaderFlowStepType.LogInSuccess);
        Assets.Scripts.Social.RealtimeMessageManager.ListenToChannel(response.ResponseData.PlayerId);
        CobraSocialGameServicesManager.Init();
        
        if (StaticConfigurationManager.ClientConfiguration.TutorialEnabled)
        {
            if (response.ResponseData.TutorialGamePhase != GameTutorialPhase.Completed || response.ResponseData.TutorialLobbyPhase != LobbyTutorialPhase.Completed)
            {
                LogFlowEvent(PreloaderFlowStepType.InitializeTutorial);
                TutorialFlowManager.InitializeTutorialPhases(response.ResponseData.TutorialLobbyPhase, response.ResponseData.TutorialGamePhase);
                TutorialFlowManager.SetTutorial(true, false);
            
                if (response.ResponseData.TutorialGamePhase == GameTutorialPhase.New)
                {
                    _progressLoaderSlider.value = 1;
                    LogFlowEvent(PreloaderFlowStepType.TutorialLoadGameScene);
                    Scenes.LoadScene(Types.CobraSceneType.Game);
                    return;
                }
            }
        }
            
        if (!string.IsNullOrEmpty(response.ResponseData.ClientMessage))
        {
            var playerPref = PlayerPrefs.GetString(CLIENT_MESSAGE_PLAYER_PREF_KEY, string.Empty);
            if (response.ResponseData.ClientMessage != playerPref)
            {
                _clientMessage = response.ResponseData.ClientMessage;
            }
        }

        StoreManager.Init(StoreManager.GetStorePackageData(response.ResponseData));

        UpdateDeviceToken();
        StartCoroutine(LoadLobbyScene());
    }

    private static void DebugRewardPopup(Response<LoginResponse> response)
    {
    }
    
    private void HandleBadHttpResponse(Response<LoginResponse> response)
    {
        var popupRequest = new BasicTextPopupRequest("Failed to connect", "Check your internet and press OK to try again", PopupButtonType.Confirm, "PreloaderLoginHTTPFailure")
        {
            ConfirmClickedCallback = (request) => { Login(); }
        };
        
        PopupManager.ShowPopup(popupRequest);
        
        Debug.LogErrorFormat("Received bad login HTTP response: {0} {1}", response.ServerResponse.ResponseStatus, response.ServerResponse.ErrorMessage);
    }
    
    private void HandleBadGameServerResponse(Response<LoginResponse> response)
    {
        switch (response.ResponseData.StatusCode)
        {
                
            case StatusCodeType.InvalidGameVersion:
                Utils.PopupUtils.ShowNewGameVersionPopup();
                break;

            case StatusCodeType.FacebookAuthError:
                PlayerPrefUtil.SetWasLoggedInToFacebook(false);
                Login();
                break;
        
            default:
            {
                var popupRequest = new BasicTextPopupRequest("Failed to connect (" + response.ResponseData.StatusCode + ")",
                    "Check your internet and press OK to try again",
                    PopupButtonType.Confirm, "FailedToLogin_GeneralError")
                {
                    ConfirmClickedCallback = (request) => { Login(); }
                };
        
                PopupManager.ShowPopup(popupRequest);
                break;
            }
        }
        
        Debug.LogErrorFormat("Received bad login server response: {0} {1}", response.ResponseData.StatusCode, response.ResponseData.Error);
    }
    
    private void UpdateDeviceToken()
    {
        if (!string.IsNullOrEmpty(NotificationManager.DeviceToken))
        {
            Debug.Log("Device token ready " + NotificationManager.DeviceToken);
            MetaServerWrapper.UpdateDeviceToken(NotificationManager.DeviceToken);
        }
        else
        {
            Debug.Log("Waiting for device token");
            NotificationManager.OnInitialized += (string deviceToken) =>
            {
                MetaServerWrapper.UpdateDeviceToken(deviceToken);
            };
        }
    }

    private void LateUpdate()
    {
        if (_asyncOperation == null)
        {
            return;
        }
        
        _progressLoaderSlider.value = _asyncOperation.progress;
        _progressPercentageText.text = (_asyncOperation.progress * 100).ToString("N0") + "%";
    }

    private void CheckApiOverride()
    {
        var path = Path.Combine(Application.dataPath, API_OVERRIDE_FILE);
        Debug.Log("Override path:" + path);
        if (File.Exists(path))
        {
            var file = File.ReadAllText(path).Trim();
            Debug.Log("Override found: " + file);
            StaticConfigurationManager.GameServerConfiguration.InternalMetaServerEndpoint = file;
        }
    }

    private IEnumerator LoadLobbyScene()
    {
        LogFlowEvent(PreloaderFlowStepType.LoadingLobbyScene);
        if (MonoSingleton<MetaTopBarUIManager>.instance != null)
        {
            MonoSingleton<MetaTopBarUIManager>.instance.SetVisibility(true);
        }
        _asyncOperation = SceneManager.LoadSceneAsync(Scenes.Type.Menu, LoadSceneMode.Additive);
        
        while (!_asyncOperation.isDone)
        {
            yield return null;
        }

        _statusText.text = "Entering Game";
        _progressLoaderSlider.value = 1f;
        _progressPercentageText.text = "100%";
        
        yield return new WaitForSeconds(1);
        yield return FastTween.Tween(1, 0, 1, f => _canvasGroup.alpha = f);

        if (!string.IsNullOrEmpty(_clientMessage))
        {
            var popupRequest = new BasicTextPopupRequest(CLIENT_MESSAGE_TITLE, _clientMessage, PopupButtonType.Confirm, CLIENT_MESSAGE_PLAYER_PREF_KEY)
            {
                ConfirmClickedCallback = (request) =>
                {
                    PlayerPrefs.SetString(CLIENT_MESSAGE_PLAYER_PREF_KEY, _clientMessage);
                }
            };
            
            PopupManager.ShowPopup(popupRequest);
        }
        
        UnloadPreloaderScene();
    }

    private void UnloadPreloaderScene()
    {
        LogFlowEvent(PreloaderFlowStepType.PreloaderDone);
        SceneManager.UnloadSceneAsync(Scenes.Type.Preloader);
        SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(Scenes.Type.Menu));
    }
}
