/*
 * Tracks a player's session on the client: when it starts, how long it lasts, and how many coins,
 * gems and certain chests were gained or spent during it. The static constructor wires this up. A
 * session starts when PlayerMetaStateClientManager reports it is initialized and a new session is
 * due, player data updates feed the currency counters, and chest openings feed the chest counters.
 * Pausing the app ends the session and records the time, and resuming after more than 30 seconds
 * away reloads the Preloader scene and marks a new session as due. A coroutine also checks once a
 * second whether the lobby has been offline long enough to force a relogin popup.
 */
using System;
using System.Collections;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using MideRel.Utils;
using RSG;
using Types;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Managers
{
    public static class ClientSessionManager
    {
        private const string SESSION_ID_STRING_FORMAT = "{0}_{1}";

        private const float SECONDS_IN_BACKGROUND_REQUIRED_TO_RESTART_SESSION = 30f;
        private const float SECONDS_IN_LOBBY_WITHOUT_INTERNET_CONNECTION_REQUIRED_TO_RELOGIN = 20f;

        private static int _latestGemsSnapshot;
        private static int _latestCoinsSnapshot;
        private static bool _lastPauseState;
        private static DateTime _timePaused;
        /// <summary>
        /// Starts true so that the first initialization opens a session. ResetSession clears it,
        /// and TerminateCurrentSession sets it again.
        /// </summary>
        private static bool _shouldStartNewSession = true;
        /// <summary>
        /// Latches once the lost-connection popup is shown, so the popup appears at most once per
        /// session. ResetSession clears it.
        /// </summary>
        private static bool _didLoseConnection;
        private static float _timeEnteredLobby;
        private static float _sessionStartTime;

        public static event Action SessionEnded;
        public static event Action SessionStarted;

        public static int EnterLobbyCounter { get; set; }
        public static int TotalRoundsInSession { get; set; }
        public static int TotalWinsInSession { get; set; }

        public static int ChestFreeUnlock { get; private set; }
        public static int ChestMonsterUnlock { get; private set; }
        public static int ChestCrownUnlock { get; private set; }

        public static bool IsInSession { get; private set; }
        public static string SessionId { get; private set; }
        /// <summary>
        /// Gives the real seconds since ResetSession, unaffected by time scale and truncated to
        /// whole seconds.
        /// </summary>
        public static int SessionLength { get { return (int) (Time.realtimeSinceStartup - _sessionStartTime); } }

        public static string ClientUDID
        {
            get
            {
                return SystemInfo.deviceUniqueIdentifier;
            }
        }

        public static int TotalCoinsEarned { get; private set; }
        public static int TotalGemsEarned { get; private set; }
        public static int GemsUsedInSession { get; private set; }
        public static int CoinsUsedInSession { get; private set; }

        public static string ApplicationPlatform { get; private set; }

        /// <summary>
        /// Runs once, on first use of the class. Nothing in this class removes the subscriptions
        /// made here.
        /// </summary>
        static ClientSessionManager()
        {
            ApplicationPlatform = Application.platform.ToString();

            JBMonoHelper.HelperGameObject.ApplicationPause += OnApplicationPause;
            JBMonoHelper.HelperGameObject.ApplicationQuit += OnApplicationQuit;

            JBMonoHelper.HelperGameObject.StartCoroutine(CheckForLostConnectionWhileInLobbyCoroutine());

            LobbyUiManager.EnteredLobby += OnEnteredLobby;

            MetaServerWrapper.OpenedChest += OnOpenedChest;

            PlayerMetaStateClientManager.Initialized += PlayerMetaStateClientManagerOnInitialized;
        }

        private static void OnOpenedChest(OpenChestResponse openChestResponse)
        {
            // Only Crown, Monster and Free chests are counted. The other listed types are ignored,
            // and any value not listed throws ArgumentOutOfRangeException.
            switch (openChestResponse.ChestData.Type)
            {
                case ChestType.Crown:
                    ChestCrownUnlock++;
                    break;
                case ChestType.Monster:
                    ChestMonsterUnlock++;
                    break;
                case ChestType.Free:
                    ChestFreeUnlock++;
                    break;
                case ChestType.None:
                case ChestType.Basic:
                case ChestType.Common:
                case ChestType.Epic:
                case ChestType.Legendary:
                case ChestType.Rare:
                case ChestType.Tutorial:
                case ChestType.LootGoblin:
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Loops forever on the helper object, with one check per second of scaled time.
        /// </summary>
        private static IEnumerator CheckForLostConnectionWhileInLobbyCoroutine()
        {
            while (true)
            {
                CheckForLostConnectionWhileInLobby();

                yield return new WaitForSeconds(1f);
            }
        }

        private static void OnEnteredLobby()
        {
            // Time.time is scaled game time. Before the first lobby entry this stays 0, so the
            // lobby-time condition then measures from game start.
            _timeEnteredLobby = Time.time;
        }

        private static void CheckForLostConnectionWhileInLobby()
        {
            var activeScene = SceneManager.GetActiveScene();
            if (activeScene.buildIndex != (int)CobraSceneType.Landing)
            {
                return;
            }

            if (_didLoseConnection)
            {
                return;
            }

            // Both thresholds must be passed: more than 20 seconds without internet and more than
            // 20 seconds since entering the lobby. For example, 25 s offline but only 15 s in the
            // lobby shows nothing yet.
            if (InternetReachabilityVerifier.Instance.getTimeWithoutInternetConnection() <=
                SECONDS_IN_LOBBY_WITHOUT_INTERNET_CONNECTION_REQUIRED_TO_RELOGIN)
            {
                return;
            }

            if (Time.time - _timeEnteredLobby <= SECONDS_IN_LOBBY_WITHOUT_INTERNET_CONNECTION_REQUIRED_TO_RELOGIN)
            {
                return;
            }

            _didLoseConnection = true;

            // With the close button and both click-to-close options off, the confirm button is the
            // only way out, and it leads to TimeoutPopupCallback.
            var connectionLostPopupRequest = new ConnectionLostPopupRequest(PopupButtonType.Confirm, ForcedDisconnectionType.Timeout)
            {
                HasCloseButton = false,
                BodyClickCloses = false,
                BackgroundClickCloses = false
            };
            connectionLostPopupRequest.ConfirmClickedCallback = TimeoutPopupCallback;

            PopupManager.ShowPopup(connectionLostPopupRequest);
        }

        private static void TimeoutPopupCallback(BasePopupRequest basePopupRequest)
        {
            InternetReachabilityVerifier.Instance.forceReverification();
            Scenes.LoadScene(CobraSceneType.Preloader);
        }

        private static void PlayerMetaStateClientManagerOnInitialized()
        {
            // This subscribes on every initialization, including ones that start no new session.
            PlayerMetaStateClientManager.ClientInstance.PlayerDataUpdated += OnPlayerDataUpdated;

            if (!_shouldStartNewSession)
            {
                return;
            }

            StartNewSession();
        }

        private static void OnPlayerDataUpdated(PlayerData playerData)
        {
            UpdateCoinsSnapshot(playerData.Cash);
            UpdateGemsSnapshot(playerData.Gems);
        }

        private static void StartNewSession()
        {
            // The reset runs first so that the counters and snapshots start from the current
            // player data before the session is announced.
            ResetSession();

            // Joins the session token and the login timestamp with an underscore, giving
            // "token_timestamp".
            SessionId = string.Format(SESSION_ID_STRING_FORMAT, PlayerMetaStateClientManager.SessionToken, MetaServerWrapper.LoginResponse.Timestamp);

            IsInSession = true;

            SessionStarted.SafeInvoke();
        }

        private static void EndSession()
        {
            // Only the pause time is recorded here. IsInSession is left unchanged, and the time
            // spent away is judged on resume.
            _timePaused = DateTime.Now;

            SessionEnded.SafeInvoke();
        }

        private static void OnApplicationQuit()
        {
        }

        private static void OnApplicationPause(bool pause)
        {
            // Repeated notifications of the same state are ignored, and so is any change while an
            // in-app purchase is in progress, in which case _lastPauseState is not updated.
            // Because _lastPauseState starts false, a resume with no earlier pause does nothing.
            if (pause == _lastPauseState || StoreManager.IsIapTransactionInProgress)
            {
                return;
            }

            _lastPauseState = pause;

            if (pause)
            {
                EndSession();
                return;
            }

            // On resume, nothing is decided until the promise for the Preloader, Landing or Game
            // scene being active resolves.
            SceneUtil.WaitForActiveScene(new[] { (int)CobraSceneType.Preloader, (int)CobraSceneType.Landing,
                    (int)CobraSceneType.Game }, 5f).Done(TryTerminateCurrentSession);
        }

        private static void TryTerminateCurrentSession()
        {
            // For example, 45 seconds between pause and resume is more than 30 and restarts the
            // session, while 20 seconds keeps the current one.
            if ((DateTime.Now - _timePaused).TotalSeconds <= SECONDS_IN_BACKGROUND_REQUIRED_TO_RESTART_SESSION)
            {
                return;
            }
            TerminateCurrentSession();
        }

        private static void TerminateCurrentSession()
        {
            IsInSession = false;
            // Marking a new session as due lets the next initialization after the Preloader reload
            // start one.
            _shouldStartNewSession = true;

            Scenes.LoadScene(CobraSceneType.Preloader);
        }

        /// <summary>
        /// Counts increases as earned and decreases as spent, measured from the previous value.
        /// With a snapshot of 100, a new amount of 130 adds 30 earned, and a later 90 then adds 40
        /// spent. A change of zero adds nothing.
        /// </summary>
        private static void UpdateCoinsSnapshot(int currentCoinsAmount)
        {
            var diff = currentCoinsAmount - _latestCoinsSnapshot;
            var abs = Mathf.Abs(diff);
            if (diff > 0)
            {
                TotalCoinsEarned += abs;
            }
            else
            {
                CoinsUsedInSession += abs;
            }

            _latestCoinsSnapshot = currentCoinsAmount;
        }

        private static void UpdateGemsSnapshot(int currentGemsAmount)
        {
            var diff = currentGemsAmount - _latestGemsSnapshot;
            var abs = Mathf.Abs(diff);
            if (diff > 0)
            {
                TotalGemsEarned += abs;
            }
            else
            {
                GemsUsedInSession += abs;
            }

            _latestGemsSnapshot = currentGemsAmount;
        }

        private static void ResetSession()
        {
            IsInSession = false;
            _didLoseConnection = false;
            _shouldStartNewSession = false;

            // The snapshots start at the current balances, so only changes after this point count
            // toward earned and spent.
            _latestCoinsSnapshot = PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash;
            _latestGemsSnapshot = PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems;

            EnterLobbyCounter = 0;
            _sessionStartTime = Time.realtimeSinceStartup;

            TotalRoundsInSession = 0;
            TotalWinsInSession = 0;

            TotalCoinsEarned = 0;
            CoinsUsedInSession = 0;

            TotalGemsEarned = 0;
            GemsUsedInSession = 0;

            ChestCrownUnlock = 0;
            ChestFreeUnlock = 0;
            ChestMonsterUnlock = 0;
        }
    }
}
