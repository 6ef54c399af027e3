/*
 * Turns game, lobby, store, social, tutorial and session events raised elsewhere into analytics
 * events and forwards them to a single CobraAnalyticsManager. Init creates that manager from
 * configuration and attaches handlers to static events. Handlers that need player meta state are
 * attached later, in PlayerMetaStateClientManagerOnInitialized, and round handlers are attached
 * only while the scene with build index 2 is active. Each handler builds an event object and
 * passes it to LogEvent, which drops it outside a session (except preloader events), stamps a
 * running event number and shared session and player fields, then sends it at once or queues it.
 * Queued events go out when SubmitAllPendingEvents runs on round results, scene changes and
 * session end, and some handlers also report directly to Facebook and AppsFlyer.
 */
namespace Assets.Scripts.Analytics
{
    #region

    using System;
    using System.Linq;
    using Assets.Scripts.Analytics.Events;
    using Assets.Scripts.Analytics.Events.Base;
    using Assets.Scripts.Analytics.Events.Data;
    using Assets.Scripts.Analytics.Events.Meta;
    using Assets.Scripts.Billing;
    using Assets.Scripts.Facebook;
    using Assets.Scripts.Lobby.Armory;
    using Assets.Scripts.Lobby.Popups;
    using Assets.Scripts.Managers;
    using Assets.Scripts.Networking.Meta;
    using Assets.Scripts.Networking.Meta.Data;
    using Assets.Scripts.Networking.Meta.Responses;
    using Assets.Scripts.Networking.Meta.Types;
    using Assets.Scripts.Player.Controller;
    using Assets.Scripts.Social;
    using Assets.Scripts.StateMachine;
    using Assets.Scripts.StateMachine.States;
    using Assets.Scripts.Tutorial;
    using Assets.Scripts.Tutorial.Types;
    using Assets.Scripts.Types;
    using Assets.Scripts.UI;
    using Assets.Scripts.UI.MetaTopBar;
    using Assets.Scripts.UI.PromotionalPopup;
    using Assets.Scripts.UI.Social;
    using Assets.Scripts.Units;
    using Assets.Scripts.Utils;
    using global::Analytics;
    using global::Networking;
    using MideRel.Analytics;
    using MideRel.Billing;
    using MideRel.Billing.BillingEventArgs;
    using MideRel.Billing.Misc;
    using MideRel.Extensions;
    using MideRel.Utils;
    using UnityEngine.SceneManagement;
    using UnityEngine.Serialization;
    using TimeSpan = System.TimeSpan;
    using OperationCanceledException = System.OperationCanceledException;
    using global::Analytics.Events.Facebook;
    using global::Analytics.Events.Friends;
    using global::Analytics.Events.Objects;
    using global::Analytics.Events.Base;
    using global::Analytics.Events.Meta;
    using global::Analytics.Events.Tutorial;
    using Assets.Scripts.Networking.Meta.Objects;
    using Assets.Scripts.Networking.Meta.Objects.Chests;
    using Assets.Scripts.Networking.Meta.Objects.Store;
    using Assets.Scripts.Social.Data;
    using Assets.Scripts.Social.Data.Types;
    #endregion

    /// <summary>
    /// Static class responsible for the un-nested events tracking. 
    /// </summary>
    /// <remarks>This class should NEVER be inherited from MonoBehaviour</remarks>
    public static class ClientAnalyticsManager
    {
        #region Private Members

        /// <summary>
        /// Created by Init. It stays null when analytics is disabled or creation fails, and in both
        /// cases Init attaches no handlers, so no handler attached by Init ever runs without it.
        /// </summary>
        private static CobraAnalyticsManager _analyticsManager;
        /// <summary>
        /// The meta screen shown before the latest change. It is null until the first change, and
        /// comparing a null nullable with an enum value is false, so the first change logs no exit
        /// event.
        /// </summary>
        private static MetaScreenType? _previouslyActiveMetaScreenType;
        /// <summary>
        /// The TriggeredByData that came with the latest meta screen change. LogMetaScreenExitEvent
        /// reads it when the store closes, so the close event carries the trigger that opened the
        /// store.
        /// </summary>
        private static TriggeredByData _lastTriggeredByData;
        /// <summary>
        /// The event type stamped on every Cobra event that is not a preloader event, in
        /// PopulateCobraAbstractEventData.
        /// </summary>
        private static readonly EventType _eventType;
        /// <summary>
        /// Running count of Cobra events logged in the current session. Reset sets it to 0 at
        /// session start, and each Cobra event increments it before reading it, so the first event
        /// of a session gets 1.
        /// </summary>
        private static int _eventNumber;
        #endregion

        #region Public - Init

        /// <summary>
        /// Can be called more than once: it returns early once a manager exists. When analytics is
        /// disabled, nothing is created or attached, and a later call reads the configuration
        /// again.
        /// </summary>
        public static void Init()
        {
            if (_analyticsManager != null)
            {
                return;
            }

            // Analytics is switched on or off through the shared configuration; when it is off,
            // every event source below stays unobserved.
            bool enabled = StaticConfigurationManager.SharedConfiguration.AnalyticsEnabled;

            if (!enabled)
            {
                return;
            }

            // Creation can return null. In that case an error is logged and no handler is
            // attached, which keeps LogEvent from being reached through these subscriptions
            // without a manager.
            _analyticsManager = CobraAnalyticsManagerInitialiser.InstantiateAnalyticsManager(StaticConfigurationManager.AnalyticsManagerConfiguration);

            if (_analyticsManager == null)
            {
                UnityEngine.Debug.LogError("Unable to initialize analytics manager");
                return;
            }

           // These subscriptions do not read player meta state when attached, so they are made
           // right away; the player-bound ones wait for PlayerMetaStateClientManager.
           PreloaderFlow.PreloaderFlowEvent += OnPreloaderFlowEvent;
           PreloaderFlow.PreloaderExitEvent += OnPreloaderExitEvent;
            ClientSessionManager.SessionStarted += OnSessionStarted;
            ClientSessionManager.SessionEnded += OnSessionEnded;
            MetaServerWrapper.NameSet += OnNameSet;
            PlayerMetaStateClientManager.PlayerAttributionReceived += OnPlayerAttributionReceived;
            PromotionalPopupManager.Initialized += PromotionalPopupManagerOnInitialized;
            TutorialFlowManager.Initialized += OnTutorialFlowManagerOnInitialized;
            FriendsPanel.Initialized += SubscribeToFriendsPanelEvents;
            FacebookWrapper.UserInitiatedFacebookLogin += OnClickedFacebookConnectButton;
            LobbyUI.OnBattleClicked += OnBattleClicked;

            // If the player meta state manager already exists, its handler setup runs now;
            // otherwise it runs when Initialized fires. The handler removes itself from
            // Initialized first, so it does not run again on a later Initialized.
            if (PlayerMetaStateClientManager.ClientInstance != null)
            {
                PlayerMetaStateClientManagerOnInitialized();
            }
            else
            {
                PlayerMetaStateClientManager.Initialized += PlayerMetaStateClientManagerOnInitialized;
            }


        }

        private static void OnPreloaderExitEvent(string sessionGuid, PreloaderFlowStepType currentStep, float timeSincePreloaderStartup, float timeSincePreviousStep)
        {
            LogPreloaderEvent(new PreloaderExitEvent(), currentStep, sessionGuid, timeSincePreloaderStartup, timeSincePreviousStep);
        }

        private static void OnPreloaderFlowEvent(string sessionGuid, PreloaderFlowStepType currentStep, float timeSincePreloaderStartup, float timeSincePreviousStep)
        {
            LogPreloaderEvent(new PreloaderFlowEvent(), currentStep, sessionGuid, timeSincePreloaderStartup, timeSincePreviousStep);
        }

        /// <summary>
        /// Shared by both preloader handlers, which differ only in the event object they pass.
        /// Preloader events pass LogEvent's session check, so they are recorded even before a
        /// session starts, and they are typed ClientPreloaderCobraEvent. The step enum is sent as
        /// its name.
        /// </summary>
        private static void LogPreloaderEvent(BasePreloaderEvent preloaderEvent, PreloaderFlowStepType currentStep, string sessionGuid, float timeSincePreloaderStartup, float timeSincePreviousStep)
        {
            preloaderEvent.PreloaderSessionId = sessionGuid;
            preloaderEvent.TimeFromPreviousStep = timeSincePreviousStep;
            preloaderEvent.SinceStart = timeSincePreloaderStartup;
            preloaderEvent.PreloaderStepType = currentStep.ToString();
            LogEvent(preloaderEvent, true);
        }

        private static void OnTutorialStepResolved(bool didCompleteStep, string tutorialStepName)
        {
            // The phase string comes from the game phase while TutorialFlowManager reports it is
            // in a game phase, and from the lobby phase otherwise. Both enums are sent by name, so
            // Phase holds a value from either one.
            string gamePhaseString = MonoSingleton<TutorialFlowManager>.instance.IsInGamePhase ?
                TutorialFlowManager.CurrentTutorialGamePhase.ToString() : TutorialFlowManager.CurrentTutorialLobbyPhase.ToString();
            TutorialStepEvent tutorialStepEvent = new TutorialStepEvent(PlayerMetaStateClientManager.PublicId)
            {
                Phase = gamePhaseString,
                Step = tutorialStepName,
                Result = didCompleteStep
            };
            LogEvent(tutorialStepEvent, true);
        }

        private static void OnTutorialStarted()
        {
            TutorialStartEvent tutorialStartEvent = new TutorialStartEvent(PlayerMetaStateClientManager.PublicId);
            LogEvent(tutorialStartEvent, true);
        }

        /// <summary>
        /// Runs at tutorial end and detaches every tutorial handler, including the Initialized
        /// hook, so later tutorial phase or step events are not logged even if the tutorial manager
        /// initializes again. Removing this handler from TutorialCompleted while that event is
        /// being raised is fine, because a delegate's invocation list is fixed when it is invoked.
        /// </summary>
        private static void OnTutorialCompleted()
        {
            TutorialFlowManager.Initialized -= OnTutorialFlowManagerOnInitialized;
            TutorialStepBehaviour.TutorialStepResolved -= OnTutorialStepResolved;

            // The instance handlers can be removed only while the singleton still exists; the two
            // static ones above are removed either way.
            if (MonoSingleton<TutorialFlowManager>.instance != null)
            {
                MonoSingleton<TutorialFlowManager>.instance.LobbyPhaseCompleted -= OnLobbyPhaseCompleted;
                MonoSingleton<TutorialFlowManager>.instance.LobbyPhaseStarted -= OnLobbyPhaseStarted;
                MonoSingleton<TutorialFlowManager>.instance.GamePhaseCompleted -= OnGamePhaseCompleted;
                MonoSingleton<TutorialFlowManager>.instance.GamePhaseStarted -= OnGamePhaseStarted;
                MonoSingleton<TutorialFlowManager>.instance.TutorialStarted -= OnTutorialStarted;
                MonoSingleton<TutorialFlowManager>.instance.TutorialCompleted -= OnTutorialCompleted;
            }

            // Facebook
            FacebookWrapper.LogAppEvent("finished_tutorial");

            // AppsFlyer
            UnityEngine.Debug.Log("AppsFlyer: Tutorial completed");
            // AppsFlyer receives the event name with an empty parameter dictionary.
            AppsFlyer.trackRichEvent("Tutorial_End", new System.Collections.Generic.Dictionary<string, string>());

            // The tutorial end goes to the analytics manager after the external services, and it
            // still passes through LogEvent's session check.
            TutorialEndEvent tutorialEndEvent = new TutorialEndEvent(PlayerMetaStateClientManager.PublicId);
            LogEvent(tutorialEndEvent, true);
        }

        private static void OnLobbyPhaseStarted(LobbyTutorialPhase lobbyTutorialPhase)
        {
            // Completed and WaitingForGamePhaseCompletion are filtered out, so only the remaining
            // lobby phases produce a start event. OnLobbyPhaseCompleted filters the same two
            // values, which keeps starts and ends for a phase paired.
            if (lobbyTutorialPhase == LobbyTutorialPhase.Completed || lobbyTutorialPhase == LobbyTutorialPhase.WaitingForGamePhaseCompletion)
            {
                return;
            }

            TutorialPhaseStartEvent tutorialPhaseStartEvent = new TutorialPhaseStartEvent(PlayerMetaStateClientManager.PublicId)
            {
                Type = "Lobby",
                Phase = lobbyTutorialPhase.ToString()
            };
            LogEvent(tutorialPhaseStartEvent, true);
        }

        private static void OnGamePhaseStarted(GameTutorialPhase gameTutorialPhase)
        {
            // Same pattern for game phases: every value except Completed is logged, with Type set
            // to Game instead of Lobby.
            if (gameTutorialPhase == GameTutorialPhase.Completed)
            {
                return;
            }

            TutorialPhaseStartEvent tutorialPhaseStartEvent = new TutorialPhaseStartEvent(PlayerMetaStateClientManager.PublicId)
            {
                Type = "Game",
                Phase = gameTutorialPhase.ToString()
            };
            LogEvent(tutorialPhaseStartEvent, true);
        }

        private static void OnLobbyPhaseCompleted(LobbyTutorialPhase lobbyTutorialPhase)
        {
            // Uses the same filter as OnLobbyPhaseStarted, so every logged lobby phase end has a
            // matching kind of start.
            if (lobbyTutorialPhase == LobbyTutorialPhase.Completed || lobbyTutorialPhase == LobbyTutorialPhase.WaitingForGamePhaseCompletion)
            {
                return;
            }

            TutorialPhaseEndEvent tutorialPhaseEndEvent = new TutorialPhaseEndEvent(PlayerMetaStateClientManager.PublicId)
            {
                Type = "Lobby",
                Phase = lobbyTutorialPhase.ToString()
            };
            LogEvent(tutorialPhaseEndEvent, true);
        }

        private static void OnGamePhaseCompleted(GameTutorialPhase gameTutorialPhase)
        {
            if (gameTutorialPhase == GameTutorialPhase.Completed)
            {
                return;
            }

            TutorialPhaseEndEvent tutorialPhaseEndEvent = new TutorialPhaseEndEvent(PlayerMetaStateClientManager.PublicId)
            {
                Type = "Game",
                Phase = gameTutorialPhase.ToString()
            };
            LogEvent(tutorialPhaseEndEvent, true);
        }

        /// <summary>
        /// Detaches the three popup handlers when the promotional popup manager is destroyed. If
        /// the singleton is already gone, there is nothing to detach from and the method returns.
        /// </summary>
        private static void PromotionalPopupManagerOnDestroyed()
        {
            if (MonoSingleton<PromotionalPopupManager>.instance == null)
            {
                return;
            }

            MonoSingleton<PromotionalPopupManager>.instance.PromotionalPopupRequestFailed -= OnPromotionalPopupRequestFailed;
            MonoSingleton<PromotionalPopupManager>.instance.PromotionalPopupOpened -= OnPromotionalPopupOpened;
            MonoSingleton<PromotionalPopupManager>.instance.PromotionalPopupClosed -= OnPromotionalPopupClosed;
        }

        /// <summary>
        /// Runs on each Initialized event of the promotional popup manager and attaches to the
        /// current instance, including its Destroyed event, so the three popup handlers are removed
        /// when that instance goes away.
        /// </summary>
        private static void PromotionalPopupManagerOnInitialized()
        {
            MonoSingleton<PromotionalPopupManager>.instance.Destroyed += PromotionalPopupManagerOnDestroyed;
            MonoSingleton<PromotionalPopupManager>.instance.PromotionalPopupRequestFailed += OnPromotionalPopupRequestFailed;
            MonoSingleton<PromotionalPopupManager>.instance.PromotionalPopupOpened += OnPromotionalPopupOpened;
            MonoSingleton<PromotionalPopupManager>.instance.PromotionalPopupClosed += OnPromotionalPopupClosed;
        }
        /// <summary>
        /// Attaches every handler that reads player meta state. Removing a handler that was never
        /// added does nothing, so the same first line also serves the direct call from Init.
        /// </summary>
        private static void PlayerMetaStateClientManagerOnInitialized()
        {
            PlayerMetaStateClientManager.Initialized -= PlayerMetaStateClientManagerOnInitialized;
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
			// These round and network handlers are static subscriptions that stay attached for the
			// life of the process.
			PlayerControllerClient.ReceivedRoundOverResults += OnReceivedRoundOverResults;
			PlayerControllerClient.LocalUnitSpawned += OnLocalUnitSpawned;
			WelrenexNetworkManager.ClientDisconnectedForcefully += OnClientDisconnectedForcefully;
            StoreManager.InprogressIapTransactionUpdatedEvent += OnInprogressIapTransactionUpdatedEvent;
            ArmoryAbilityButton.ArmoryAbilitySuccessfulUpgrade += OnArmoryAbilitySuccessfulUpgrade;
            MetaServerWrapper.OpenedChest += OnOpenedChest;
            MetaServerWrapper.OpenedChestWithGems += OnOpenedChestWithGems;
            MetaServerWrapper.UnlockChest += OnUnlockChest;
            StoreManager.IapPackageRedeemed += OnIapPackageRedeemed;
            StoreManager.InnerStorePackageRedeemed += OnInnerStorePackagePurchaseRedeemed;
            LobbyUiManager.EnteredLobby += OnEnteredLobby;
            LobbyUiManager.ExitedLobby += OnExitedLobby;
            // MetaTopBarUIManager is read without a null check, so its singleton has to exist when
            // this method runs.
            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;
            // PopupManager may not exist yet. In that case, the subscription is deferred to its
            // Initialized event, the same deferral Init uses for the player meta state manager.
            if (MonoSingleton<PopupManager>.instance == null)
            {
                PopupManager.Initialized += SubscribeToPopupManagerEvents;
            }
            else
            {
                SubscribeToPopupManagerEvents();
            }
            MetaServerWrapper.RespondedToFriendRequest += OnRespondedToFriendRequest;
            MetaServerWrapper.JoinFriendRequestResponse += OnJoinFriendRequestResponse;
            MetaServerWrapper.InviteSquadRequestResponse += OnInviteSquadRequestResponse;
            MetaServerWrapper.HandleSquadRequestInviteResponse += OnHandleSquadRequestInviteResponse;
            FriendRowElement.DeleteFriendPopupClosed += OnDeleteFriendPopupClosed;
            FriendRowElement.DeleteFriendPopupOpened += OnDeleteFriendPopupOpened;
            RealtimeMessageManager.RealtimeMessageReceived += OnRealtimeMessageReceived;
            UnityEngine.Debug.Log("Successfully initialized client analytics manager");
        }

        private static void SubscribeToPopupManagerEvents()
        {
            MonoSingleton<PopupManager>.instance.PopupOpened += OnPopupOpened;
            MonoSingleton<PopupManager>.instance.Closed += OnPopupClosed;
            MonoSingleton<PopupManager>.instance.ClickedConfirm += OnPopupClosed;
        }

        /// <summary>
        /// Each handler is removed before it is added, so if FriendsPanel initializes more than
        /// once, each handler stays attached a single time and each panel event is logged once.
        /// </summary>
        private static void SubscribeToFriendsPanelEvents()
        {
            MonoSingleton<FriendsPanel>.instance.FriendsPanelShown -= OnFriendsPanelShown;
            MonoSingleton<FriendsPanel>.instance.FriendsPanelShown += OnFriendsPanelShown;
            MonoSingleton<FriendsPanel>.instance.FriendsPanelClosed -= OnFriendsPanelClosed;
            MonoSingleton<FriendsPanel>.instance.FriendsPanelClosed += OnFriendsPanelClosed;
            MonoSingleton<FriendsPanel>.instance.InviteFriendClicked -= OnInviteFriendClicked;
            MonoSingleton<FriendsPanel>.instance.InviteFriendClicked += OnInviteFriendClicked;
            MonoSingleton<FriendsPanel>.instance.InviteSquadClicked -= OnInviteSquadClicked;
            MonoSingleton<FriendsPanel>.instance.InviteSquadClicked += OnInviteSquadClicked;
        }

        /// <summary>
        /// A null trigger is sent as an empty string; the event is still logged.
        /// </summary>
        private static void OnClickedFacebookConnectButton(TriggeredByData triggeredByData)
        {
            FacebookConnectButtonEvent analyticsEvent = new FacebookConnectButtonEvent(PlayerMetaStateClientManager.PublicId)
            {
                TriggeredBy = triggeredByData == null ? string.Empty : triggeredByData.TriggeredByType.ToString()
            };
            LogEvent(analyticsEvent, true);
        }

        private static void OnDeleteFriendPopupOpened(string friendId)
        {
            RemoveFriendPopupOpenEvent analyticsEvent = new RemoveFriendPopupOpenEvent(PlayerMetaStateClientManager.PublicId)
            {
                RemoteUserID = friendId
            };
            LogEvent(analyticsEvent, true);
        }

        private static void OnDeleteFriendPopupClosed(string friendId, bool removed)
        {
            RemoveFriendPopupCloseEvent analyticsEvent = new RemoveFriendPopupCloseEvent(PlayerMetaStateClientManager.PublicId)
            {
                RemoteUserID = friendId,
                Removed = removed
            };
            LogEvent(analyticsEvent, true);
        }

        private static void OnJoinFriendRequestResponse(BaseFriendData baseFriendData, JoinFriendResponse joinFriendResponse)
        {
            // Only failed join attempts are logged. An Ok status returns early, and any other
            // status code is sent by name as FailData, along with the friend's id and arena.
            if (joinFriendResponse.StatusCode == StatusCodeType.Ok)
            {
                return;
            }

            JoinFriendFailEvent analyticsEvent = new JoinFriendFailEvent(PlayerMetaStateClientManager.PublicId)
            {
                RemoteUserID = baseFriendData.PublicId,
                RemoteUserArena = baseFriendData.Arena,
                FailData = joinFriendResponse.StatusCode.ToString()
            };
            LogEvent(analyticsEvent, true);
        }

        /// <summary>
        /// Matchmake messages are ignored. Error messages take their reason from Error and every
        /// other type from SquadMessage, so a non-error message must carry a SquadMessage. The
        /// remote user id falls back to an empty string when SquadMessage is null, as it can be for
        /// an error.
        /// </summary>
        private static void OnRealtimeMessageReceived(RealtimeMessage realtimeMessage)
        {
            if (realtimeMessage.Type == RealtimeMessageType.Matchmake)
            {
                return;
            }

            string squadMessageReason = realtimeMessage.Type == RealtimeMessageType.Error ?
                realtimeMessage.Error.Reason.ToString() : realtimeMessage.SquadMessage.Reason.ToString();
            string remoteUserId = realtimeMessage.SquadMessage == null ? string.Empty : realtimeMessage.SquadMessage.PublicId;
            SquadRequestEvent analyticsEvent = new SquadRequestEvent(PlayerMetaStateClientManager.PublicId)
            {
                SquadRequestResult = squadMessageReason,
                RemoteUserID = remoteUserId
            };
            LogEvent(analyticsEvent, true);
        }

        private static void OnHandleSquadRequestInviteResponse(string squadFriendId, RealtimeSquadDataType realtimeSquadDataType)
        {
            SquadRequestHandleEvent analyticsEvent = new SquadRequestHandleEvent(PlayerMetaStateClientManager.PublicId)
            {
                RemoteUserID = squadFriendId,
                SquadRequestHandleAction = realtimeSquadDataType.ToString()
            };
            LogEvent(analyticsEvent, true);
        }

        private static void OnInviteSquadRequestResponse(BaseFriendData baseFriendData, InviteFriendToSquadResponse inviteFriendToSquadResponse)
        {
            // As in the join handler, only non-Ok responses are logged. The result is the status
            // code name, in the same SquadRequestEvent type that realtime squad messages use, here
            // with the friend's arena added.
            if (inviteFriendToSquadResponse.StatusCode == StatusCodeType.Ok)
            {
                return;
            }
            
            SquadRequestEvent analyticsEvent = new SquadRequestEvent(PlayerMetaStateClientManager.PublicId)
            {
                SquadRequestResult = inviteFriendToSquadResponse.StatusCode.ToString(),
                RemoteUserID = baseFriendData.PublicId,
                RemoteUserArena = baseFriendData.Arena
            };
            LogEvent(analyticsEvent, true);
        }

        private static void OnInviteSquadClicked(string friendId)
        {
            SquadInviteEvent analyticsEvent = new SquadInviteEvent(PlayerMetaStateClientManager.PublicId)
            {
                RemoteUserID = friendId
            };
            LogEvent(analyticsEvent, true);
        }

        /// <summary>
        /// Every response to a friend request is logged, whatever the action, with the action sent
        /// by name.
        /// </summary>
        private static void OnRespondedToFriendRequest(BaseFriendData baseFriendData, FriendRequestActionType friendRequestActionType)
        {
            FriendRequestEvent analyticsEvent = new FriendRequestEvent(PlayerMetaStateClientManager.PublicId)
            {
                RemoteUserID = baseFriendData.PublicId,
                RemoteUserArena = baseFriendData.Arena,
                FriendRequestAction = friendRequestActionType.ToString()
            };
            LogEvent(analyticsEvent, true);
        }

        private static void OnInviteFriendClicked(string inviteUrl)
        {
            ShareGameEvent analyticsEvent = new ShareGameEvent(PlayerMetaStateClientManager.PublicId)
            {
                LinkID = inviteUrl
            };
            LogEvent(analyticsEvent, true);
        }
        private static void OnFriendsPanelClosed(GetFriendsDataResponse getFriendsDataResponse)
        {
            // A null response means there is nothing to report. Null friend or request arrays
            // count as 0, so a player with no friends is logged with zeros rather than skipped.
            if (getFriendsDataResponse == null)
            {
                return;
            }
            
            FriendsScreenCloseEvent analyticsEvent = new FriendsScreenCloseEvent(PlayerMetaStateClientManager.PublicId)
            {
                TotalFriends = getFriendsDataResponse.Friends == null ? 0 : getFriendsDataResponse.Friends.Length,
                PendingRequests = getFriendsDataResponse.FriendRequests == null ? 0 : getFriendsDataResponse.FriendRequests.Length
            };
            LogEvent(analyticsEvent, true);
        }

        private static void OnFriendsPanelShown(GetFriendsDataResponse getFriendsDataResponse)
        {
            // Same null handling as OnFriendsPanelClosed, so open and close events report counts
            // the same way.
            if (getFriendsDataResponse == null)
            {
                return;
            }

            FriendsScreenOpenEvent analyticsEvent = new FriendsScreenOpenEvent(PlayerMetaStateClientManager.PublicId)
            {
                TotalFriends = getFriendsDataResponse.Friends == null ? 0 : getFriendsDataResponse.Friends.Length,
                PendingRequests = getFriendsDataResponse.FriendRequests == null ? 0 : getFriendsDataResponse.FriendRequests.Length
            };
            LogEvent(analyticsEvent, true);
        }

        /// <summary>
        /// Attaches the tutorial handlers to the current tutorial manager instance, plus the static
        /// step event. OnTutorialCompleted removes this same set, together with the Initialized
        /// hook that calls this method.
        /// </summary>
        private static void OnTutorialFlowManagerOnInitialized()
        {
            if (MonoSingleton<TutorialFlowManager>.instance == null)
            {
                return;
            }

            MonoSingleton<TutorialFlowManager>.instance.LobbyPhaseCompleted += OnLobbyPhaseCompleted;
            MonoSingleton<TutorialFlowManager>.instance.LobbyPhaseStarted += OnLobbyPhaseStarted;
            MonoSingleton<TutorialFlowManager>.instance.GamePhaseCompleted += OnGamePhaseCompleted;
            MonoSingleton<TutorialFlowManager>.instance.GamePhaseStarted += OnGamePhaseStarted;
            MonoSingleton<TutorialFlowManager>.instance.TutorialStarted += OnTutorialStarted;
            MonoSingleton<TutorialFlowManager>.instance.TutorialCompleted += OnTutorialCompleted;
            TutorialStepBehaviour.TutorialStepResolved += OnTutorialStepResolved;
        }

        private static void OnPromotionalPopupOpened(PromotionalPopupData promotionalPopupData)
        {
            PromoPopupOpenEvent promoPopupEvent = new PromoPopupOpenEvent(PlayerMetaStateClientManager.PublicId);
            // The event is logged only if TryPopuplateBasePromotionalPopupEvent fills it;
            // otherwise nothing is sent.
            if (!TryPopuplateBasePromotionalPopupEvent(promoPopupEvent, promotionalPopupData))
            {
                return;
            }
            LogEvent(promoPopupEvent, true);
        }
        private static void OnPromotionalPopupClosed(PromotionalPopupData promotionalPopupData)
        {
            PromoPopupCloseEvent promoPopupEvent = new PromoPopupCloseEvent(PlayerMetaStateClientManager.PublicId);
            if (!TryPopuplateBasePromotionalPopupEvent(promoPopupEvent, promotionalPopupData))
            {
                return;
            }
            LogEvent(promoPopupEvent, true);
        }

        /// <summary>
        /// Fills the shared promo fields, and PromoData depends on the popup type. NoAction leaves
        /// it empty, DirectIap gets the IAP data as JSON, InGameRedirect gets the redirection enum
        /// name, and ExternalRedirect gets the URL. Any other type throws
        /// ArgumentOutOfRangeException, which reaches the code that raised the popup event.
        /// </summary>
        private static bool TryPopuplateBasePromotionalPopupEvent(BasePromoPopupEvent basePromoPopupEvent, PromotionalPopupData promotionalPopupData)
        {
            // A null event returns false, so the caller skips logging. promotionalPopupData is
            // read without a check and must not be null.
            if (basePromoPopupEvent == null)
            {
                return false;
            }
            string promoData = string.Empty;
            switch (promotionalPopupData.Type)
            {
                case PromotionalPopupType.NoAction:
                    break;
                case PromotionalPopupType.DirectIap:
                    promoData = JsonUtil.Serialize(promotionalPopupData.IapData);
                    break;
                case PromotionalPopupType.InGameRedirect:
                    promoData = promotionalPopupData.RedirectionType.ToString();
                    break;
                case PromotionalPopupType.ExternalRedirect:
                    promoData = promotionalPopupData.ExternalUrl;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            basePromoPopupEvent.PromoPopupId = promotionalPopupData.Id;
            basePromoPopupEvent.PromoActionType = promotionalPopupData.Type.ToString();
            basePromoPopupEvent.PromoData = promoData;

            return true;
        }

        private static void OnPromotionalPopupRequestFailed(string errorMessage)
        {
            // The error message text itself becomes PromoFailType; no parsing or mapping is
            // applied.
            PromoPopupFailEvent promoPopupEvent = new PromoPopupFailEvent(PlayerMetaStateClientManager.PublicId)
            {
                PromoFailType = errorMessage
            };
            LogEvent(promoPopupEvent, true);
        }

        private static void OnBattleClicked()
        {
            BattleClickEvent battleClickEvent = new BattleClickEvent(PlayerMetaStateClientManager.PublicId);
            LogEvent(battleClickEvent, true);
        }

        /// <summary>
        /// Exit is logged before enter, and both run before the stored screen and trigger are
        /// updated, because the exit check compares the new screen with the previous one. Example:
        /// going from Store to Armory logs StoreClosedEvent with the trigger that opened the store,
        /// then EnterArmoryEvent, and only then records Armory and the new trigger.
        /// </summary>
        private static void OnChangeInMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
        {
            LogMetaScreenExitEvent(metaScreenType, triggeredByData);
            LogMetaScreenEnterEvent(metaScreenType, triggeredByData);
            _lastTriggeredByData = triggeredByData;
            _previouslyActiveMetaScreenType = metaScreenType;
        }
        private static void LogMetaScreenExitEvent(MetaScreenType metaScreenType, TriggeredByData triggeredByData)
        {
            // Armory and Monstery share one exit event: leaving either for a different screen logs
            // ExitArmoryEvent and returns before the store check. Moving from Armory to Monstery
            // counts as leaving Armory, so it logs an exit here and an enter in
            // LogMetaScreenEnterEvent.
            if (metaScreenType != MetaScreenType.Armory && _previouslyActiveMetaScreenType == MetaScreenType.Armory ||
                metaScreenType != MetaScreenType.Monstery && _previouslyActiveMetaScreenType == MetaScreenType.Monstery)
            {
                ExitArmoryEvent exitArmoryEvent = new ExitArmoryEvent(PlayerMetaStateClientManager.PublicId);
                LogEvent(exitArmoryEvent, true);
                return;
            }

            // The close event uses _lastTriggeredByData, the trigger stored when the store was
            // entered, not the trigger for the screen being opened now.
            if (metaScreenType != MetaScreenType.Store && _previouslyActiveMetaScreenType == MetaScreenType.Store)
            {
                StoreClosedEvent storeClosedEvent = new StoreClosedEvent(PlayerMetaStateClientManager.PublicId);
                if (_lastTriggeredByData != null)
                {
                    storeClosedEvent.TriggeredBy = _lastTriggeredByData.TriggeredByType.ToString();
                    storeClosedEvent.TriggeredByData = _lastTriggeredByData.Data;
                }
                LogEvent(storeClosedEvent, true);
                return;
            }
        }
        private static void LogMetaScreenEnterEvent(MetaScreenType metaScreenType, TriggeredByData triggeredByData)
        {
            // Only Store, Armory and Monstery produce enter events; other screens log nothing. An
            // enter is logged even when the screen did not change: going from Store to Store logs
            // StoreOpenedEvent again with no StoreClosedEvent.
            if (metaScreenType == MetaScreenType.Store)
            {
                StoreOpenedEvent storeOpenedEvent = new StoreOpenedEvent(PlayerMetaStateClientManager.PublicId);
                if (triggeredByData != null)
                {
                    storeOpenedEvent.TriggeredBy = triggeredByData.TriggeredByType.ToString();
                    storeOpenedEvent.TriggeredByData = triggeredByData.Data;
                }
                LogEvent(storeOpenedEvent, true);
                return;
            }

            if (metaScreenType == MetaScreenType.Armory || metaScreenType == MetaScreenType.Monstery)
            {
                EnterArmoryEvent enterArmoryEvent = new EnterArmoryEvent(PlayerMetaStateClientManager.PublicId);
                LogEvent(enterArmoryEvent, true);
                return;
            }
        }

        private static void OnPlayerAttributionReceived()
        {
            // The attribution data is read from PlayerMetaStateClientManager at the time the event
            // fires and passed to the event's constructor.
            PlayerAttributionEvent playerAttributionEvent = new PlayerAttributionEvent(PlayerMetaStateClientManager.PublicId, PlayerMetaStateClientManager.AttributionData);
            LogEvent(playerAttributionEvent, true);
        }

        /// <summary>
        /// A public entry point that can run before normal startup. It calls Init itself, then
        /// waits through WaitForPlayerMetaStateClientManager with the argument 5, and builds the
        /// event only when that wait completes, so PublicId is read afterwards. The event still
        /// passes through LogEvent's session check.
        /// </summary>
        public static void SendNotificationClickedEvent(int notificationId)
        {
            Init();
            PlayerMetaStateClientManager.WaitForPlayerMetaStateClientManager(5).Done(() =>
            {
                NotificationClickedEvent notificationClickedEvent = new NotificationClickedEvent(PlayerMetaStateClientManager.PublicId)
                {
                    NotificationId = notificationId
                };
                LogEvent(notificationClickedEvent, true);
            });
        }

        /// <summary>
        /// Describes only the first item of the package, plus price, currency type, and the
        /// server's status and error. It is called only from OnInnerStorePackagePurchaseRedeemed,
        /// which passes only responses whose IsOk is true.
        /// </summary>
        private static void OnPurchasedInnerPackage(InternalStorePackageData internalStorePackageData, BuyInnerPackageResponse buyInnerPackageResponse, TriggeredByData triggeredByData)
        {
            BasePackageContentData storeableTransactionItemData = internalStorePackageData.Items[0];
            if (storeableTransactionItemData == null)
            {
                UnityEngine.Debug.LogErrorFormat("There is no item in PackageId: {0}", internalStorePackageData.Id);
                return;
            }

            InnerPurchaseEvent inAppPurchaseEvent = new InnerPurchaseEvent(PlayerMetaStateClientManager.PublicId)
            {
                JellyPackageID = internalStorePackageData.Id,
                CurrencyType = internalStorePackageData.PriceType.ToString(),
                CurrencyPrice = internalStorePackageData.Price,
                ItemName = storeableTransactionItemData.Name,
                ItemType = storeableTransactionItemData.Type,
                ItemAmount = storeableTransactionItemData.Amount,
                PurchaseStatus = buyInnerPackageResponse.StatusCode.ToString(),
                InAppData = buyInnerPackageResponse.Error
            };

            // Trigger fields stay unset when the purchase had no recorded trigger.
            if (triggeredByData != null)
            {
                inAppPurchaseEvent.TriggeredBy = triggeredByData.TriggeredByType.ToString();
                inAppPurchaseEvent.TriggeredByData = triggeredByData.Data;
            }

            LogEvent(inAppPurchaseEvent, true);
        }

        /// <summary>
        /// Sends an approved purchase to AppsFlyer and Facebook, and is skipped when there is no
        /// login response. Revenue is formatted with the invariant culture, so the decimal
        /// separator is always a dot: 4.99 is sent as "4.99" even on a device whose locale writes
        /// "4,99".
        /// </summary>
        private static void TryLogPurchaseEvent(float price)
        {
            if (MetaServerWrapper.LoginResponse == null)
            {
                return;
            }

            UnityEngine.Debug.Log("AppsFlyer: InApp purchase approved");
            
            AppsFlyer.trackRichEvent("InApp_Purchase", new System.Collections.Generic.Dictionary<string, string>
            {
                {"ActionType", "Approve"},
                {"af_revenue", price.ToString(System.Globalization.CultureInfo.InvariantCulture)}
            });
            
            FacebookWrapper.LogAppEvent("iap");
        }

        #region Event Handlers

        private static void OnEnteredLobby()
        {
            // Lobby enter and exit are logged immediately; ClientSessionManager keeps its own
            // lobby counter, which LogEndSessionEvent reads.
            var enterLobbyEvent = new EnterLobbyEvent(PlayerMetaStateClientManager.PublicId);

            LogEvent(enterLobbyEvent, true);
        }

        private static void OnExitedLobby()
        {
            var exitLobbyEvent = new ExitLobbyEvent(PlayerMetaStateClientManager.PublicId);

            LogEvent(exitLobbyEvent, true);
        }

        private static void OnPopupOpened(IPopup popup)
        {
            // LastScreen is the name of the active Unity scene when the popup opens, not a meta
            // screen type.
            PopupOpenedEvent popupOpenedEvent = new PopupOpenedEvent(PlayerMetaStateClientManager.PublicId)
            {
                PopupType = popup.Name,
                LastScreen = SceneManager.GetActiveScene().name
            };

            LogEvent(popupOpenedEvent, true);
        }

        private static void OnPopupClosed(IPopup popup, PopupTerminationType popupTerminationType)
        {
           PopupClosedEvent popupClosedEvent = new PopupClosedEvent(PlayerMetaStateClientManager.PublicId)
            {
                PopupType = popup.Name,
                ActionTaken = popupTerminationType.ToString()
            };

            LogEvent(popupClosedEvent, true);
        }

        /// <summary>
        /// Reports the upgrade to AppsFlyer first, then builds ItemUpgradeEvent from the ability's
        /// metadata. The unit type decides both the Army or Monster label and the slot category
        /// computed by AbilityUtil.GetAbilitySlotType. The coin cost comes from the upgrade data's
        /// Cash.
        /// </summary>
        private static void OnArmoryAbilitySuccessfulUpgrade(ArmoryAbilitySuccessfulUpgradeData armoryAbilitySuccessfulUpgradeData)
        {
            UnityEngine.Debug.Log("AppsFlyer: Ability Upgraded");
            
            AppsFlyer.trackRichEvent("Ability_Upgrade", new System.Collections.Generic.Dictionary<string, string>());
            
            DynamicAbilityMetadata dynamicAbilityMetadata = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(armoryAbilitySuccessfulUpgradeData.UpgradeItemResponse.Id);

            bool isArmyUnitType = dynamicAbilityMetadata.UnitType.IsArmyUnitType();
            
            // The event has three parameter slots, so at most three attribute changes are kept;
            // any beyond the third are dropped by Take(3).
            ArmoryAbilityAttributeUpgradeData[] armoryAbilityAttributeUpgradeDatas = armoryAbilitySuccessfulUpgradeData.ArmoryAbilityAttributeDatas.Take(3).ToArray();
            
            ItemUpgradeEvent itemUpgradeEvent = new ItemUpgradeEvent(PlayerMetaStateClientManager.PublicId)
            {
                AbilityType = armoryAbilitySuccessfulUpgradeData.UpgradeItemResponse.Id.ToString(),
                AbilityLevel = armoryAbilitySuccessfulUpgradeData.UpgradeItemResponse.CurrentLevel,
                UnitMetaType = isArmyUnitType ? "Army" : "Monster",
                UnitType = dynamicAbilityMetadata.UnitType.ToString(),
                AbilityCategoryType = AbilityUtil.GetAbilitySlotType(isArmyUnitType, dynamicAbilityMetadata.Slot).ToString(),
                CurrencyType = "Coins",
                CurrencyPrice = armoryAbilitySuccessfulUpgradeData.UpgradeData.Cash
            };

            // Slots are filled in order, and unused ones keep their defaults. Each balance is the
            // attribute's current value plus its upgrade amount: CurrentValue 10 and
            // CurrentUpgradeValue 2 give UpgradeParameter 2 and BalanceParameter 12. With two
            // attributes, only slots 1 and 2 are set.
            if (!armoryAbilityAttributeUpgradeDatas.IsNullOrEmpty())
            {
                if (armoryAbilityAttributeUpgradeDatas.Length >= 1)
                {
                    itemUpgradeEvent.ItemParameter1 = armoryAbilityAttributeUpgradeDatas[0].Type.ToString();
                    itemUpgradeEvent.UpgradeParameter1 = armoryAbilityAttributeUpgradeDatas[0].CurrentUpgradeValue;
                    itemUpgradeEvent.BalanceParameter1 = armoryAbilityAttributeUpgradeDatas[0].CurrentValue + itemUpgradeEvent.UpgradeParameter1;
                }

                if (armoryAbilityAttributeUpgradeDatas.Length >= 2)
                {
                    itemUpgradeEvent.ItemParameter2 = armoryAbilityAttributeUpgradeDatas[1].Type.ToString();
                    itemUpgradeEvent.UpgradeParameter2 = armoryAbilityAttributeUpgradeDatas[1].CurrentUpgradeValue;
                    itemUpgradeEvent.BalanceParameter2 = armoryAbilityAttributeUpgradeDatas[1].CurrentValue + itemUpgradeEvent.UpgradeParameter2;
                }

                if (armoryAbilityAttributeUpgradeDatas.Length >= 3)
                {
                    itemUpgradeEvent.ItemParameter3 = armoryAbilityAttributeUpgradeDatas[2].Type.ToString();
                    itemUpgradeEvent.UpgradeParameter3 = armoryAbilityAttributeUpgradeDatas[2].CurrentUpgradeValue;
                    itemUpgradeEvent.BalanceParameter3 = armoryAbilityAttributeUpgradeDatas[2].CurrentValue + itemUpgradeEvent.UpgradeParameter3;
                }
            }

            LogEvent(itemUpgradeEvent, true);
        }

        /// <summary>
        /// Maps each purchase progress state to an action. PurchaseStart becomes Open,
        /// PurchaseCanceled becomes Cancel, PurchaseConsumeSuccess becomes Approve, and the four
        /// error states become Fail. The intermediate states leave the action null, so nothing is
        /// logged for them. A state outside the switch throws ArgumentOutOfRangeException.
        /// </summary>
        private static void OnInprogressIapTransactionUpdatedEvent(PurchaseProgressEventArgs purchaseProgressEventArgs, InprogressIAPTransactionData inprogressIapTransactionData)
        {
            // Without transaction data there is nothing to describe, so the update is reported
            // only in the Unity log.
            if (inprogressIapTransactionData == null)
            {
                UnityEngine.Debug.LogErrorFormat("{0} , but inProgessIapTransactionData is NULL", purchaseProgressEventArgs.ProgressState);
                return;
            }

            InAppActionType? inAppActionType = null;
            switch (purchaseProgressEventArgs.ProgressState)
            {
                case PurchaseProgressStateType.PurchaseStart:
                    inAppActionType = InAppActionType.Open;
                    break;
                case PurchaseProgressStateType.InitiatePurchase:
                case PurchaseProgressStateType.PurchaseAuth:
                case PurchaseProgressStateType.PurchaseSuccessful:
                case PurchaseProgressStateType.VerificationSuccess:
                    break;
                case PurchaseProgressStateType.PurchaseCanceled:
                    inAppActionType = InAppActionType.Cancel;
                    break;
                case PurchaseProgressStateType.PurchaseConsumeSuccess:
                    inAppActionType = InAppActionType.Approve;
                    break;
                case PurchaseProgressStateType.PurchaseError:
                case PurchaseProgressStateType.VerificationError:
                case PurchaseProgressStateType.VerificationFailed:
                case PurchaseProgressStateType.PurchaseConsumeError:
                    inAppActionType = InAppActionType.Fail;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(purchaseProgressEventArgs), purchaseProgressEventArgs.ProgressState, null);
            }

            if (!inAppActionType.HasValue)
            {
                return;
            }

            InAppPurchaseEvent inAppPurchaseEvent = new InAppPurchaseEvent(PlayerMetaStateClientManager.PublicId);
            // If TrySetInAppPurchaseEvent returns early, the event is still logged on the next
            // line, carrying only the fields LogEvent fills.
            TrySetInAppPurchaseEvent(inAppActionType.Value, inAppPurchaseEvent, inprogressIapTransactionData, purchaseProgressEventArgs.ErrorMessage, purchaseProgressEventArgs.TransactionProduct.TransactionId);
            LogEvent(inAppPurchaseEvent, true);
            // Only approvals also go to AppsFlyer and Facebook, with the package price as revenue.
            if (inAppActionType == InAppActionType.Approve && inAppActionType.HasValue)
            {
                TryLogPurchaseEvent(inprogressIapTransactionData.IapStorePackageData.Price);
            }
        }

        private static void OnClientDisconnectedForcefully(ForcedDisconnectionType forcedDisconnectionType)
        {
            // Captures the disconnect type together with device, OS, connection type, and the
            // latest packet loss and average ping from ClientNetworkStatsCalculator.
            ConnectionErrorEvent analyticsEvent = new ConnectionErrorEvent(PlayerMetaStateClientManager.PublicId)
            {
                ErrorType = forcedDisconnectionType.ToString(),
                Device = UnityEngine.SystemInfo.deviceModel,
                OperatingSystem = UnityEngine.SystemInfo.operatingSystem,
                ConnectionType = InternetChecker.GetConnectionType(),
				PacketLossPercentage = ClientNetworkStatsCalculator.LastPacketLossPercentage,
				AveragePing = ClientNetworkStatsCalculator.AveragePing
            };
            LogEvent(analyticsEvent, true);
        }
        private static void OnReceivedRoundOverResults(RoundOverPlayerResult roundOverPlayerResult, int mutationPoints)
        {
            // A round with no slot chest, crown chest or monster chest only flushes the queue.
            // Otherwise ChestReceivedEvent is queued rather than sent immediately, and the flush
            // that follows sends it together with round events queued during play, such as
            // JoinRoundEvent, StartRoundEvent and ChooseUnitEvent.
            if (roundOverPlayerResult.ChestType == ChestType.None && !roundOverPlayerResult.ReceivedCrownChest && !roundOverPlayerResult.ReceivedMonsterChest)
            {
                SubmitAllPendingEvents();
                return;
            }

            ChestReceivedEvent myEvent = new ChestReceivedEvent(PlayerMetaStateClientManager.PublicId)
            {
                SlotChestType = roundOverPlayerResult.ChestType.ToString(),
                AvailableSlotChests = PlayerMetaStateClientManager.ArmyChestsAmount,
                DidReceiveCrownChest = roundOverPlayerResult.ReceivedCrownChest,
                DidReceiveMonsterChest = roundOverPlayerResult.ReceivedMonsterChest,
                CrownPoints = roundOverPlayerResult.CrownPoints
            };
            LogEvent(myEvent);
            SubmitAllPendingEvents();
        }
        private static void OnUnlockChest(int chestIndex)
        {
            // The index refers to a slot in ArmyChestButtonRow. The row singleton, the slot and
            // its chest data are each checked, and if any is missing the event is silently
            // skipped.
            if (MonoSingleton<ArmyChestButtonRow>.instance == null )
            {
                return;
            }
            if (MonoSingleton<ArmyChestButtonRow>.instance[chestIndex] == null)
            {
                return;
            }
            ArmyChestData armyChestData = MonoSingleton<ArmyChestButtonRow>.instance[chestIndex].ChestData;
            if (armyChestData == null)
            {
                return;
            }
            ChestUnlockedEvent myEvent = new ChestUnlockedEvent(PlayerMetaStateClientManager.PublicId)
            {
                SlotChestType = armyChestData.ChestType.ToString(),
                AvailableSlotChests = PlayerMetaStateClientManager.ArmyChestsAmount,
                UnlockTime = armyChestData.OpenEndTime
            };
            LogEvent(myEvent, true);
        }
        private static void OnInnerStorePackagePurchaseRedeemed(InternalStorePackageData internalStorePackageData, BuyInnerPackageResponse buyInnerPackageResponse, TriggeredByData triggeredByData)
        {
            // Only responses whose IsOk is true are logged. The purchase is recorded first, then a
            // ChestOpenedEvent if the package contained a chest.
            if (buyInnerPackageResponse == null || !buyInnerPackageResponse.IsOk)
            {
                return;
            }

            OnPurchasedInnerPackage(internalStorePackageData, buyInnerPackageResponse, triggeredByData);

            if (buyInnerPackageResponse.ChestData != null)
            {
                OnOpenedPurchasedChest(buyInnerPackageResponse.ChestData);
            }
        }
        private static void OnIapPackageRedeemed(ProcessTransactionResponse processTransactionResponse)
        {
            // For real-money packages, only the chest opening is logged here; the purchase itself
            // is reported through OnInprogressIapTransactionUpdatedEvent.
            if (!processTransactionResponse.IsOk || processTransactionResponse.ChestData == null)
            {
                return;
            }

            OnOpenedPurchasedChest(processTransactionResponse.ChestData);
        }
        /// <summary>
        /// Shared by both purchase paths. Chest type, coins, gems, item list and unlocked items
        /// come from the claim data, and both lists are sent as JSON strings.
        /// </summary>
        private static void OnOpenedPurchasedChest(ClaimChestData claimChestData)
        {
            if (claimChestData == null || claimChestData.ChestData == null)
            {
                return;
            }

            string chestType = claimChestData.ChestData.Type.ToString();
            string chestAbilities = claimChestData.ChestData == null ? null : JsonUtil.Serialize(claimChestData.ChestData.Items);
            string newAbilityTypes = JsonUtil.Serialize(claimChestData.UnlockedItems);
            ChestOpenedEvent analyticsEvent = new ChestOpenedEvent(PlayerMetaStateClientManager.PublicId)
            {
                ChestType = chestType,
                TotalCoinsEarned = claimChestData.ChestData.Coins,
                TotalGemsEarned = claimChestData.ChestData.Gems,
                ChestGainedAbilities = chestAbilities,
                NewAbilityTypes = newAbilityTypes
            };
            LogEvent(analyticsEvent, true);
        }

        /// <summary>
        /// Same fields as the other chest openings, plus RemainingTime and PaidGems taken from the
        /// gems data. The response and its ChestData are read without null checks.
        /// </summary>
        private static void OnOpenedChestWithGems(OpenedArmyChestWithGemsData openedArmyChestWithGemsData, OpenChestResponse openChestResponse)
        {
            string chestType = openChestResponse.ChestData.Type.ToString();
            string chestAbilities = JsonUtil.Serialize(openChestResponse.ChestData.Items);
            string newAbilityTypes = JsonUtil.Serialize(openChestResponse.UnlockedItems);
            ChestOpenedEvent analyticsEvent = new ChestOpenedEvent(PlayerMetaStateClientManager.PublicId)
            {
                ChestType = chestType,
                TotalCoinsEarned = openChestResponse.ChestData.Coins,
                TotalGemsEarned = openChestResponse.ChestData.Gems,
                ChestGainedAbilities = chestAbilities,
                NewAbilityTypes = newAbilityTypes,
                RemainingTime = openedArmyChestWithGemsData.RemainingTime,
                PaidGems = openedArmyChestWithGemsData.PaidGems
            };
            LogEvent(analyticsEvent, true);
        }

        /// <summary>
        /// The response's runtime type selects the chest label. OpenMonsterChestResponse gives
        /// Monster and OpenCrownChestResponse gives Crown. Any other response is reported to
        /// AppsFlyer as Slot, while the analytics event uses the chest data's own type name.
        /// </summary>
        private static void OnOpenedChest(OpenChestResponse openChestResponse)
		{
            string chestType = string.Empty;
            if (openChestResponse is OpenMonsterChestResponse)
            {
                UnityEngine.Debug.Log("AppsFlyer: Chest opened - Monster");
                
                AppsFlyer.trackRichEvent("Chest_Open", new System.Collections.Generic.Dictionary<string, string>
                {
                    {"ChestType", "Monster"}
                });
                
                chestType = "Monster";
            }
            else if (openChestResponse is OpenCrownChestResponse)
            {
                UnityEngine.Debug.Log("AppsFlyer: Chest opened - Crown");
                
                AppsFlyer.trackRichEvent("Chest_Open", new System.Collections.Generic.Dictionary<string, string>
                {
                    {"ChestType", "Crown"}
                });
                
                chestType = "Crown";
            }
            else
            {
                UnityEngine.Debug.Log("AppsFlyer: Chest opened - Slot");
                
                AppsFlyer.trackRichEvent("Chest_Open", new System.Collections.Generic.Dictionary<string, string>
                {
                    {"ChestType", "Slot"}
                });
                
                chestType = openChestResponse.ChestData.Type.ToString();
            }

			string chestAbilities = JsonUtil.Serialize(openChestResponse.ChestData.Items);
			string newAbilityTypes = JsonUtil.Serialize(openChestResponse.UnlockedItems);
			ChestOpenedEvent analyticsEvent = new ChestOpenedEvent(PlayerMetaStateClientManager.PublicId)
			{
				ChestType = chestType,
				TotalCoinsEarned = openChestResponse.ChestData.Coins,
				TotalGemsEarned = openChestResponse.ChestData.Gems,
				ChestGainedAbilities = chestAbilities,
				NewAbilityTypes = newAbilityTypes
			};
			LogEvent(analyticsEvent, true);
		}

        /// <summary>
        /// Copies transaction details into the event. It returns without setting anything when the
        /// transaction data is null or its package has no first item. ItemType and ItemAmount
        /// describe only the first item, while ItemTypeAmount holds the whole item list as JSON.
        /// </summary>
        private static void TrySetInAppPurchaseEvent(InAppActionType actionType, InAppPurchaseEvent inAppPurchaseEvent, InprogressIAPTransactionData inprogressIapTransactionData, string errorMessage, string vendorTransactionId)
        {
            if (inprogressIapTransactionData == null 
                || inprogressIapTransactionData.IapStorePackageData.Items.IsNullOrEmpty()
                || inprogressIapTransactionData.IapStorePackageData.Items[0] == null)
            {
                return;
            }
            
            BasePackageContentData packageContentData = inprogressIapTransactionData.IapStorePackageData.Items[0];
            string itemTypeAmount = JsonUtil.Serialize(inprogressIapTransactionData.IapStorePackageData.Items);

            if (inprogressIapTransactionData.TriggeredByData != null)
            {
                inAppPurchaseEvent.TriggeredBy = inprogressIapTransactionData.TriggeredByData.TriggeredByType.ToString();
                inAppPurchaseEvent.TriggeredByData = inprogressIapTransactionData.TriggeredByData.Data;
            }

            inAppPurchaseEvent.ActionType = actionType.ToString();
            inAppPurchaseEvent.VendorPackageID = inprogressIapTransactionData.IapStorePackageData.ExternalCode;
            inAppPurchaseEvent.InfraTransactionID = inprogressIapTransactionData.TransactionId;
            inAppPurchaseEvent.VendorTransactionID = vendorTransactionId;
            inAppPurchaseEvent.JellyPackageID = inprogressIapTransactionData.IapStorePackageData.Id;
            inAppPurchaseEvent.ItemPrice = inprogressIapTransactionData.IapStorePackageData.Price;
            inAppPurchaseEvent.ItemType = packageContentData.Name;
            inAppPurchaseEvent.ItemAmount = packageContentData.Amount;
            inAppPurchaseEvent.InAppData = errorMessage;
            inAppPurchaseEvent.ItemTypeAmount = itemTypeAmount;

        }

        /// <summary>
        /// The end event is logged before the flush, so EndSessionEvent goes out together with
        /// everything still queued.
        /// </summary>
        private static void OnSessionEnded()
        {
            LogEndSessionEvent();
            SubmitAllPendingEvents();
        }

        private static void OnSessionStarted()
        {
            // Both a login response and a player meta state instance are required, since the
            // session events read both; without them, the start is not logged and the counter is
            // not reset.
            if (MetaServerWrapper.LoginResponse == null || PlayerMetaStateClientManager.ClientInstance == null)
            {
                return;
            }

            // The counter is reset before the first events of the session are numbered, so each
            // session starts counting at 1.
            Reset();
            LogStartSessionEvent();
            TryLogFirstLoginEvent(MetaServerWrapper.LoginResponse);
        }

        private static void Reset()
        {
            _eventNumber = 0;
        }

        private static void TryLogFirstLoginEvent(LoginResponse loginResponse)
        {
            // Facebook and AppsFlyer are notified only when the login response marks a first
            // login. These calls bypass LogEvent, so they are not numbered or session-checked.
            if (!loginResponse.IsFirstLogin)
            {
                return;
            }

            FacebookWrapper.LogAppEvent("first_load");
            
            UnityEngine.Debug.Log("AppsFlyer: Player created");
            
            AppsFlyer.trackRichEvent("Player_Created", new System.Collections.Generic.Dictionary<string, string>());
        }

        private static void OnNameSet(string playerName)
        {
            CobraPlayerSetOnceEvent nameSetEvent = new CobraPlayerSetOnceEvent(PlayerMetaStateClientManager.PublicId)
            {
                name = playerName
            };

            LogEvent(nameSetEvent, true);
        }

        /// <summary>
        /// Repeats the readiness check of the session start because it reads the login response's
        /// social data. The chest fields do not share names with the enum values: Basic fills the
        /// Common field, Common the Limited field, Epic the Unique field and Legendary the
        /// Extraordinary field. LogStartSessionEvent uses the same mapping, and the two must stay
        /// in step. Monster and star chests are reported as 1 or 0.
        /// </summary>
        private static void LogEndSessionEvent()
        {
            if (MetaServerWrapper.LoginResponse == null || PlayerMetaStateClientManager.ClientInstance == null)
            {
                return;
            }

            EndSessionEvent endSessionEvent = new EndSessionEvent(PlayerMetaStateClientManager.PublicId)
            {
                EnterLobbyCount = ClientSessionManager.EnterLobbyCounter,
                TotalRoundsInSession = ClientSessionManager.TotalRoundsInSession,
                TotalWinsInSession = ClientSessionManager.TotalWinsInSession,
                TotalCoinsEarned = ClientSessionManager.TotalCoinsEarned,
                TotalGemsEarned = ClientSessionManager.TotalGemsEarned,
                GemsUsedInSession = ClientSessionManager.GemsUsedInSession,
                CoinsUsedInSession = ClientSessionManager.CoinsUsedInSession,
                AvailableFreeChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Free),
                AvailableCommonChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Basic),
                AvailableLimitedChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Common),
                AvailableRareChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Rare),
                AvailableUniqueChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Epic),
                AvailableExtraordinaryChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Legendary),
                AvailableMonsterChests = PlayerMetaStateClientManager.HasMonsterChest ? 1 : 0,
                AvailableStarChests = PlayerMetaStateClientManager.HasStarChest ? 1 : 0,
                PendingRequests = MetaServerWrapper.LoginResponse.Social.PendingFriendRequests,
                ChestFreeUnlock = ClientSessionManager.ChestFreeUnlock,
                ChestMonsterUnlock = ClientSessionManager.ChestMonsterUnlock,
                ChestCrownUnlock = ClientSessionManager.ChestCrownUnlock
            };

            LogEvent(endSessionEvent, true);
        }

        /// <summary>
        /// Sends CobraPlayerAddEvent with LoginCount 1 before StartSessionEvent, so right after
        /// Reset they get event numbers 1 and 2. TimeZone is the standard, non-daylight name of the
        /// local zone.
        /// </summary>
        private static void LogStartSessionEvent()
        {
            CobraPlayerAddEvent cobraPlayerAddEvent = new CobraPlayerAddEvent(PlayerMetaStateClientManager.PublicId)
            {
                LoginCount = 1
            };
            LogEvent(cobraPlayerAddEvent, true);
            
            StartSessionEvent startSessionEvent = new StartSessionEvent(PlayerMetaStateClientManager.PublicId)
            {
                PlayerID = PlayerMetaStateClientManager.PublicId,
                TimeZone = System.TimeZone.CurrentTimeZone.StandardName,
                Device = UnityEngine.SystemInfo.deviceModel,
                OperatingSystem = UnityEngine.SystemInfo.operatingSystem,
                SystemLanguage = UnityEngine.Application.systemLanguage.ToString(),
                PlayerName = PlayerMetaStateClientManager.PlayerName,
                AvailableFreeChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Free),
                AvailableCommonChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Basic),
                AvailableLimitedChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Common),
                AvailableRareChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Rare),
                AvailableUniqueChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Epic),
                AvailableExtraordinaryChests = PlayerMetaStateClientManager.GetChestAmountWithType(ChestType.Legendary),
                AvailableMonsterChests = PlayerMetaStateClientManager.HasMonsterChest ? 1 : 0,
                AvailableStarChests = PlayerMetaStateClientManager.HasStarChest ? 1 : 0,
                ConnectionType = InternetChecker.GetConnectionType(),
                OnlineFriends = MetaServerWrapper.LoginResponse.Social.OnlineFriends,
                PendingRequests = MetaServerWrapper.LoginResponse.Social.PendingFriendRequests,
                ExperimentId = MetaServerWrapper.LoginResponse.ClientVariables.ExperimentId,
                ExperimentVariationId = MetaServerWrapper.LoginResponse.ClientVariables.ExperimentVariationId,
                ConnectedToFacebook = FacebookWrapper.IsLoggedInToFacebook
            };

            LogEvent(startSessionEvent, true);
        }

        private static void OnActiveSceneChanged(Scene arg0, Scene scene)
        {
            // Round handlers are attached only while the scene with build index 2 is active, and
            // switching to any other scene detaches them.
            if (scene.buildIndex == 2)
            {
                SubscribeToRoundEvents();
            }
            else
            {
                ClearRoundEventListeners();
            }

            // Every scene change also flushes queued events, whichever branch ran.
            SubmitAllPendingEvents();
        }

        private static void SubscribeToRoundEvents()
        {
            GameRunningState.RoundStartedClient += OnRoundStartedClient;
            NetworkedSegmentManager.ClientJoinedActiveRound += OnClientJoinedRound;
        }

        private static void ClearRoundEventListeners()
        {
            GameRunningState.RoundStartedClient -= OnRoundStartedClient;
            NetworkedSegmentManager.ClientJoinedActiveRound -= OnClientJoinedRound;
        }

        private static void OnClientJoinedRound()
        {
            // Logs only for regular clients with a running state machine.
            if (CobraStateMachine.Instance == null || GameManager.ClientState != ClientStateType.Regular)
            {
                return;
            }

            // Elapsed time is round length minus remaining time, written as mm:ss from the
            // TimeSpan's Minutes and Seconds: RoundTime 300 with 215 remaining gives 85 seconds,
            // written as 01:25. Hours are not part of the string.
            TimeSpan timeSinceStart = TimeSpan.FromSeconds(MonoSingleton<GlobalConfigManager>.instance.RoundTime - Managers.RoundTimeManager.Instance.RemainingTimeSyncVar);
            string time = string.Format("{0}:{1}", timeSinceStart.Minutes.ToString().PadLeft(2, '0'), timeSinceStart.Seconds.ToString().PadLeft(2, '0'));

            JoinRoundEvent analyticsEvent = new JoinRoundEvent(PlayerMetaStateClientManager.PublicId)
            {
                TimeWhenJoinedRound = time,
                GameState = CobraStateMachine.Instance.GameState.ToString()
            };

            LogEvent(analyticsEvent);
        }

        private static void OnRoundStartedClient()
        {
            // Requires the local player and its unit selection controller, and a regular client.
            // Team is Monster or Army depending on the selection, and the event is queued until
            // the next flush.
            if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.UnitSelectionControllerClient == null || GameManager.ClientState != ClientStateType.Regular)
            {
                return;
            }

            StartRoundEvent analyticsEvent = new StartRoundEvent(PlayerMetaStateClientManager.PublicId)
            {
                Team = PlayerControllerClient.Me.UnitSelectionControllerClient.IsMonsterSelection ? "Monster" : "Army"
            };

            LogEvent(analyticsEvent);
        }

        private static void OnLocalUnitSpawned()
        {
            // Requires the local player, its unit and the network manager, and a regular client;
            // mounted unit types are not logged.
            if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null || WelrenexNetworkManager.Instance == null || GameManager.ClientState != ClientStateType.Regular)
            {
                return;
            }

            BaseUnit unit = PlayerControllerClient.Me.Unit;
            if (unit.Type.IsMountedUnitType())
            {
                return;
            }

            // The equipped-item indices for the main and secondary ability depend on whether the
            // unit is an army type.
            int mainAbilityIndex = AbilityUtil.GetMainAbilityIndex(unit.Type.IsArmyUnitType());
            int secondaryAbilityIndex = AbilityUtil.GetSecondaryAbilityIndex(unit.Type.IsArmyUnitType());

            PlayerMetaStateManager playerMetaStateManager = PlayerMetaStateClientManager.ClientInstance;
            global::Assets.Scripts.Networking.Meta.Objects.UnitEquippedItems unitEquippedItems = playerMetaStateManager.GetEquippedItems(PlayerControllerClient.Me.Unit.Type);

            // Without equipped items, neither ability can be described, so the event is skipped
            // and an error is logged.
            if (unitEquippedItems == null)
            {
                UnityEngine.Debug.LogErrorFormat("Tried to Log ChooseUnitEvent, for UnitType: {0}, but equipped items is null", unit.Type);
                return;
            }

            // Ability levels fall back to 0 when no armory item data exists for the equipped id.
            // Available units and abilities are sent as JSON arrays of their names.
            ChooseUnitEvent chooseUnitEvent = new ChooseUnitEvent(PlayerMetaStateClientManager.PublicId)
            {
                Team = unit.Type.IsArmyUnitType() ? "Army" : "Monster",
                UnitType = unit.Type.ToString(),
                UnitsAvailable = global::MideRel.Utils.JsonUtil.Serialize(PlayerMetaStateClientManager.AvailableUnits.Select(x => x.ToString())),
                ChangedWeapon = PlayerMetaStateClientManager.DidRecentlyChangeAbilityForUnit(unit.Type),
                MainAbilityType = unitEquippedItems[mainAbilityIndex].ToString(),
                MainAbilityNew = PlayerMetaStateClientManager.DidRecentlyUnlockedAbility(unitEquippedItems[mainAbilityIndex]),
                MainAbilityLevel = playerMetaStateManager.GetArmoryItemDataById(unitEquippedItems[mainAbilityIndex]) == null ? 0 : playerMetaStateManager.GetArmoryItemDataById(unitEquippedItems[mainAbilityIndex]).Level,
                SecondaryAbilityType = unitEquippedItems[secondaryAbilityIndex].ToString(),
                SecondaryAbilityNew = PlayerMetaStateClientManager.DidRecentlyUnlockedAbility(unitEquippedItems[secondaryAbilityIndex]),
                SecondaryAbilityLevel = playerMetaStateManager.GetArmoryItemDataById(unitEquippedItems[secondaryAbilityIndex]) == null ? 0 : playerMetaStateManager.GetArmoryItemDataById(unitEquippedItems[secondaryAbilityIndex]).Level,
                AbilitiesAvailable = global::MideRel.Utils.JsonUtil.Serialize(playerMetaStateManager.GetAvailableAbilities().Select(x => x.ToString())),
                IsAutoSelect = PlayerControllerClient.Me.UnitSelectionControllerClient.IsAutoSelect,
                NumPlayUnitType = UnitManager.RoundUnitPlayCounterDictionary[unit.Type]
            };

            LogEvent(chooseUnitEvent);
        }

        /// <summary>
        /// Sends every queued event. It is called on round results, scene changes and session end.
        /// </summary>
        private static void SubmitAllPendingEvents()
        {
            _analyticsManager.SubmitAllPendingEvents();
        }

        #endregion

        #region LogEvent

        /// <summary>
        /// The central path for every event. Outside a session, only preloader events pass; others
        /// are dropped with a warning. Cobra events get the next event number and a type, and
        /// player events also get session and player fields. immediate true sends the event now;
        /// false queues it until SubmitAllPendingEvents. Example: after Reset, CobraPlayerAddEvent
        /// gets 1 and StartSessionEvent gets 2.
        /// </summary>
        private static void LogEvent(AbstractAnalyticsEvent analyticsEvent, bool immediate = false)
        {
            bool isPreloaderEvent = analyticsEvent is BasePreloaderEvent;
            if (!ClientSessionManager.IsInSession && !isPreloaderEvent)
            {
                UnityEngine.Debug.LogWarningFormat("Client is not part of an active session. Cannot log event: {0}", analyticsEvent.EventName);
                return;
            }
            CobraAbstractEvent cobraAbstractEvent = analyticsEvent as CobraAbstractEvent;
            if (cobraAbstractEvent != null)
            {
                // The increment happens before populating, so numbers start at 1 and equal the
                // count of Cobra events logged this session, preloader events included.
                IncrementEventNumber();
                PopulateCobraAbstractEventData(cobraAbstractEvent, isPreloaderEvent);
            }

            CobraAbstractPlayerEvent cobraAbstractPlayerEvent = cobraAbstractEvent as CobraAbstractPlayerEvent;
            if (cobraAbstractPlayerEvent != null)
            {
                PopulateCobraBasePlayerEventData(cobraAbstractPlayerEvent);
            }
            // Most handlers pass true. JoinRound, StartRound, ChooseUnit and ChestReceived events
            // use the default and wait for a flush.
            if (immediate)
            {
                _analyticsManager.LogImmediateEvent(analyticsEvent);
            }
            else
            {
                _analyticsManager.LogEvent(analyticsEvent);
            }
        }

        private static void IncrementEventNumber()
        {
            _eventNumber++;
        }

        /// <summary>
        /// Preloader events are typed ClientPreloaderCobraEvent, and all other Cobra events get
        /// _eventType. Both kinds carry the current counter value.
        /// </summary>
        private static void PopulateCobraAbstractEventData(CobraAbstractEvent cobraAbstractEvent, bool isPreloaderEvent)
        {
            if (cobraAbstractEvent == null)
            {
                UnityEngine.Debug.LogError("Unable to PopulateCobraAbstractEventData, because CobraAbstractEvent is null");
                return;
            }

            EventType eventType = isPreloaderEvent ? EventType.ClientPreloaderCobraEvent : _eventType;
            cobraAbstractEvent.EventNumber = _eventNumber;
            cobraAbstractEvent.EventType = eventType.ToString();
        }

        /// <summary>
        /// Session duration and id, rank, arena, platform, version and device id are always set.
        /// Balances need PlayerData; without it, an error is logged and the event is still sent
        /// with the balances left unset.
        /// </summary>
        private static void PopulateCobraBasePlayerEventData(CobraAbstractPlayerEvent cobraAbstractPlayerEvent)
        {
            if (cobraAbstractPlayerEvent == null)
            {
                UnityEngine.Debug.LogError("Unable to PopulateCobraBasePlayerEventData, since CobraAbstractPlayerEvent is null");
                return;
            }

            cobraAbstractPlayerEvent.SessionDuration = ClientSessionManager.SessionLength;
            cobraAbstractPlayerEvent.SessionID = ClientSessionManager.SessionId;
            cobraAbstractPlayerEvent.PlayerRank = PlayerMetaStateClientManager.PlayerRank;
            cobraAbstractPlayerEvent.CurrentArena = PlayerMetaStateClientManager.Arena;
            cobraAbstractPlayerEvent.ApplicationPlatform = ClientSessionManager.ApplicationPlatform;
            cobraAbstractPlayerEvent.Version = VersionUtil.GetBundleVersion();
            cobraAbstractPlayerEvent.UDID = ClientSessionManager.ClientUDID;

            if (PlayerMetaStateClientManager.ClientInstance == null || PlayerMetaStateClientManager.ClientInstance.PlayerData == null)
            {
                UnityEngine.Debug.LogError("Unable to populate coins and gems balance, since PlayerMetaStateClientManager.ClientInstance or PlayerMetaStateClientManager.ClientInstance.PlayerData is null");
                return;
            }

            cobraAbstractPlayerEvent.CoinsBalance = PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash;
            cobraAbstractPlayerEvent.GemsBalance = PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems;
        }

        #endregion

        #endregion
    }
}
