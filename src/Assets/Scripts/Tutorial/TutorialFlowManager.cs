/*
 * Runs a tutorial with two tracks, lobby phases and in-game phases, kept in static properties
 * shared by every caller. InitializeTutorialPhases seeds both tracks. StartLobbyFlow and
 * StartGameFlow move their track to the next phase and fire that phase's Animator trigger.
 * CompleteCurrentLobbyPhase and CompleteCurrentGamePhase report the current phase to the meta
 * server. Their callbacks raise the completion events and then reload the preloader, re-enable the
 * play button or chain another report. Once both tracks reach Completed, the client returns to
 * Regular state and the tutorial scene is unloaded.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Tutorial
{
    /// <summary>
    /// The Animator is required because InternalInit fetches it with GetComponent, and both flow
    /// starters drive it without a null check.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class TutorialFlowManager : MonoSingleton<TutorialFlowManager>
    {
        public const string TutorialPlayerName = " ";

        /// <summary>
        /// PlayerPrefs key set to 1 the first time the PlaySoldier game phase starts, so
        /// TutorialStarted fires only once per local prefs store.
        /// </summary>
        private const string TUTORIAL_STARTED_PREF_KEY = "TUTORIAL_STARTED";

        private const string TUTORIAL_ERROR_TITLE = "Something bad happend...";
        private const string TUTORIAL_MESSAGE_BODY = "Unable to complete tutorial. Please press OK to refresh the game";
        /// <summary>
        /// Passed to the popup request as its name, alongside the title and body above.
        /// </summary>
        private const string TUTORIAL_MESSAGE_NAME = "TutorialCompletionError";

        /// <summary>
        /// Lobby phase to trigger hash. New and Completed have no entry. GetNextLobbyPhase never
        /// returns New, and StartLobbyFlow returns on Completed before the lookup, so the indexer
        /// cannot miss.
        /// </summary>
        private static readonly Dictionary<LobbyTutorialPhase, int> TutorialLobbyPhaseAnimatorHashes =
            new Dictionary<LobbyTutorialPhase, int>
            {
                { LobbyTutorialPhase.UnlockTutorialChest, Animator.StringToHash("Lobby Phase 1.1") },
                { LobbyTutorialPhase.UpgradeAbility, Animator.StringToHash("Lobby Phase 1.2") },
                { LobbyTutorialPhase.UnlockMonsterChest, Animator.StringToHash("Lobby Phase 1.3") },
                { LobbyTutorialPhase.WaitingForGamePhaseCompletion, Animator.StringToHash("Lobby Phase 1.4") }
            };

        /// <summary>
        /// Game phase to trigger hash. Every non-Completed result of GetNextGamePhase (PlaySoldier,
        /// DefendCity, PlayMonster) has an entry.
        /// </summary>
        private static readonly Dictionary<GameTutorialPhase, int> TutorialGamePhaseAnimatorHashes =
            new Dictionary<GameTutorialPhase, int>
            {
                { GameTutorialPhase.PlaySoldier, Animator.StringToHash("Game Phase 1") },
                { GameTutorialPhase.PlayHelicopter, Animator.StringToHash("Game Phase 2") },
                { GameTutorialPhase.DefendCity, Animator.StringToHash("Game Phase 3") },
                { GameTutorialPhase.PlayMonster, Animator.StringToHash("Game Phase 4") }
            };

        /// <summary>
        /// Public step-trigger hashes; this class does not read them itself.
        /// </summary>
        public static readonly Dictionary<TutorialTriggerType, int> TutorialStepTriggerAnimatorHashes =
            new Dictionary<TutorialTriggerType, int>
            {
                { TutorialTriggerType.Advance, Animator.StringToHash("AdvanceStep")},
                { TutorialTriggerType.Fail, Animator.StringToHash("FailStep") },
                { TutorialTriggerType.Stop, Animator.StringToHash("StopTutorial")}
            };

        /// <summary>
        /// Stays disabled until a flow starts, and is disabled again by TryStopTutorialFlow.
        /// </summary>
        private Animator _controllerAnimator;

        public event Action<GameTutorialPhase> GamePhaseCompleted;
        public event Action<GameTutorialPhase> GamePhaseStarted;
        public event Action<LobbyTutorialPhase> LobbyPhaseCompleted;
        public event Action<LobbyTutorialPhase> LobbyPhaseStarted;

        public event Action TutorialStarted;
        public event Action TutorialCompleted;

        /// <summary>
        /// Static, yet cleared in InternalOnDestroy, so destroying the instance drops every
        /// subscriber.
        /// </summary>
        public static event Action Initialized;

        /// <summary>
        /// Set true by StartGameFlow and false by StartLobbyFlow, only after the phase turns out
        /// not to be Completed.
        /// </summary>
        public bool IsInGamePhase { get; private set; }


        public static LobbyTutorialPhase CurrentTutorialLobbyPhase { get; private set; }
        public static GameTutorialPhase CurrentTutorialGamePhase { get; private set; }

        public TutorialDataManager TutorialDataManager => _tutorialDataManager;
        private readonly TutorialDataManager _tutorialDataManager = new TutorialDataManager();


        /// <summary>
        /// Derived from the global client state, which SetTutorial and CompleteTutorial write.
        /// </summary>
        public static bool IsTutorialActive => GameManager.ClientState == ClientStateType.Tutorial;

        public static bool DebugMode { get; private set; }

        /// <summary>
        /// Play is blocked only during the tutorial, while the lobby is at UpgradeAbility or the
        /// game track is Completed. For example, lobby UpgradeAbility gives false; lobby
        /// UnlockTutorialChest with game DefendCity gives true.
        /// </summary>
        public static bool IsPlayButtonActive =>
                !(IsTutorialActive && (CurrentTutorialLobbyPhase == LobbyTutorialPhase.UpgradeAbility ||
                    CurrentTutorialGamePhase == GameTutorialPhase.Completed));

        /// <summary>
        /// Overwrites both tracks directly, with no events and no animator change.
        /// </summary>
        public static void InitializeTutorialPhases(LobbyTutorialPhase lobbyTutorialPhase,
            GameTutorialPhase gameTutorialPhase)
        {
            CurrentTutorialGamePhase = gameTutorialPhase;
            CurrentTutorialLobbyPhase = lobbyTutorialPhase;
        }

        public static void SetTutorial(bool enableTutorial, bool debugMode = false)
        {
            // With the tutorial disabled in client configuration, the call changes nothing, not
            // even the client state.
            if (!StaticConfigurationManager.ClientConfiguration.TutorialEnabled)
            {
                return;
            }

            GameManager.ClientState = enableTutorial ? ClientStateType.Tutorial : ClientStateType.Regular;
            // DebugMode can only be true while the tutorial is being enabled.
            DebugMode = enableTutorial && debugMode;

            if (enableTutorial)
            {
                SceneUtil.TryLoadSceneAdditive(MetaScenes.Tutorial);
            }
            else
            {
                SceneManager.UnloadSceneAsync(MetaScenes.Tutorial);
            }
        }

        /// <summary>
        /// Initialized is raised before the Animator is fetched and disabled.
        /// </summary>
        protected override void InternalInit()
        {
            Initialized.SafeInvoke();
            _controllerAnimator = GetComponent<Animator>();
            // Kept off so no phase state runs until a flow explicitly starts one.
            _controllerAnimator.enabled = false;
        }

        protected override void InternalOnDestroy()
        {
            GamePhaseCompleted = null;
            GamePhaseStarted = null;
            LobbyPhaseCompleted = null;
            LobbyPhaseStarted = null;
            Initialized = null;
            TutorialStarted = null;
            TutorialCompleted = null;
        }

        /// <summary>
        /// Server callback for CompleteCurrentGamePhase. The top bar timer and armory buttons are
        /// restored first, so they come back even when the request fails. Transport errors are
        /// checked before server-reported errors, and either one shows the reload popup. On
        /// success, GamePhaseCompleted gets the phase just reported.
        /// </summary>
        private void OnGamePhaseCompleted(Response<UpdateTutorialPhaseResponse> response)
        {
            MonoSingleton<MetaTopBarUIManager>.instance.SetTimerTextVisibility(true);
            MonoSingleton<ArmoryUiManager>.instance.SetAbilityDisplayButtonsVisibility(true);
            MonoSingleton<ArmoryUiManager>.instance.SetSelectButtonInteractability(true);

            if (!response.IsOk)
            {
                Debug.LogErrorFormat("HTTP error: {0} {1}", response.ServerResponse.ResponseStatus,
                    response.ServerResponse.ErrorMessage);
                PromptTutorialErrorPopup();
                return;
            }

            if (!response.ResponseData.IsOk)
            {
                Debug.LogErrorFormat("Server error: {0} {1}", response.ResponseData.StatusCode,
                    response.ResponseData.Error);
                PromptTutorialErrorPopup();
                return;
            }

            GamePhaseCompleted.SafeInvoke(CurrentTutorialGamePhase);

            switch(CurrentTutorialGamePhase)
            {
                case GameTutorialPhase.New:
                case GameTutorialPhase.DefendCity:
                    break;
                case GameTutorialPhase.PlaySoldier:
                case GameTutorialPhase.PlayHelicopter:
                    Scenes.LoadScene(global::Types.CobraSceneType.Preloader);
                    break;
                // Chains a second report for Completed. Its callback lands in the Completed case
                // below, which ends the tutorial if the lobby track is also done and otherwise
                // reloads the preloader.
                case GameTutorialPhase.PlayMonster:
                    CurrentTutorialGamePhase = GameTutorialPhase.Completed;
                    CompleteCurrentGamePhase();
                    break;
                case GameTutorialPhase.Completed:
                    if (CurrentTutorialLobbyPhase == LobbyTutorialPhase.Completed)
                    {
                        CompleteTutorial();
                    }
                    else
                    {
                        Scenes.LoadScene(global::Types.CobraSceneType.Preloader);
                    }
                    break;
                default:
                    // Any value outside the listed phases throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Server callback for CompleteCurrentLobbyPhase, with the same two-level error check as
        /// the game callback.
        /// </summary>
        private void OnLobbyPhaseCompleted(Response<UpdateTutorialPhaseResponse> response)
        {
            if (!response.IsOk)
            {
                Debug.LogErrorFormat("HTTP error: {0} {1}", response.ServerResponse.ResponseStatus,
                    response.ServerResponse.ErrorMessage);
                PromptTutorialErrorPopup();
                return;
            }

            if (!response.ResponseData.IsOk)
            {
                Debug.LogErrorFormat("Server error: {0} {1}", response.ResponseData.StatusCode,
                    response.ResponseData.Error);
                PromptTutorialErrorPopup();
                return;
            }

            LobbyPhaseCompleted.SafeInvoke(CurrentTutorialLobbyPhase);

            switch (CurrentTutorialLobbyPhase)
            {
                case LobbyTutorialPhase.New:
                case LobbyTutorialPhase.UnlockTutorialChest:
                    break;

                // Both phases end with Play usable again, since IsPlayButtonActive blocks it
                // during UpgradeAbility.
                case LobbyTutorialPhase.WaitingForGamePhaseCompletion:
                case LobbyTutorialPhase.UpgradeAbility:
                    LobbyUI.instance.SetPlayButton(true);
                    break;

                // Like PlayMonster on the game side, this moves to Completed and reports again, so
                // the callback reenters at the Completed case.
                case LobbyTutorialPhase.UnlockMonsterChest:
                    CurrentTutorialLobbyPhase = LobbyTutorialPhase.Completed;
                    CompleteCurrentLobbyPhase();
                    break;

                case LobbyTutorialPhase.Completed:
                    // The tutorial ends only when both tracks are Completed; otherwise this case
                    // does nothing.
                    if (CurrentTutorialGamePhase == GameTutorialPhase.Completed)
                    {
                        CompleteTutorial();
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The popup has no close button, and Confirm reloads the preloader scene.
        /// </summary>
        public static void PromptTutorialErrorPopup()
        {
            var tutorialErrorPopup = new BasicTextPopupRequest(TUTORIAL_ERROR_TITLE, TUTORIAL_MESSAGE_BODY,
                PopupButtonType.Confirm, TUTORIAL_MESSAGE_NAME) { HasCloseButton = false };
            tutorialErrorPopup.ConfirmClickedCallback = request => Scenes.LoadScene(global::Types.CobraSceneType.Preloader);
            PopupManager.ShowPopup(tutorialErrorPopup);
        }

        /// <summary>
        /// Acts only on the PlaySoldier phase when the pref is unset. The pref is written before
        /// invoking, and the handlers are cleared afterwards, so they run at most once.
        /// </summary>
        private void TryInvokeFirstTimeTutorialEvent()
        {
            if (CurrentTutorialGamePhase != GameTutorialPhase.PlaySoldier)
            {
                return;
            }

            var hasTutorialStarted = PlayerPrefs.GetInt(TUTORIAL_STARTED_PREF_KEY, 0) != 0;

            if (hasTutorialStarted)
            {
                return;
            }
            
            PlayerPrefs.SetInt(TUTORIAL_STARTED_PREF_KEY, 1);
            TutorialStarted.SafeInvoke();
            TutorialStarted = null;
        }
        
        private void CompleteTutorial()
        {
            // Set here as well as in SetTutorial, because SetTutorial returns early when the
            // configuration disables the tutorial.
            GameManager.ClientState = ClientStateType.Regular;
            TutorialCompleted.SafeInvoke();
            // Handlers are dropped after one call, so later completions do not reach them.
            TutorialCompleted = null;
            SetTutorial(false);
        }

        /// <summary>
        /// Reports the phase as an int with a null lobby value. It does not advance the phase;
        /// StartGameFlow does that.
        /// </summary>
        public void CompleteCurrentGamePhase()
        {
            MetaServerWrapper.UpdateTutorialPhase(null, (int)CurrentTutorialGamePhase,
                OnGamePhaseCompleted);
        }

        public void CompleteCurrentLobbyPhase()
        {
            MetaServerWrapper.UpdateTutorialPhase((int)CurrentTutorialLobbyPhase, null,
                OnLobbyPhaseCompleted);
        }

        /// <summary>
        /// Advances first, then starts the animator. For example, current DefendCity becomes
        /// PlayMonster and sets the "Game Phase 4" trigger. From PlaySoldier the next phase is
        /// DefendCity. Completed returns early, leaving IsInGamePhase and the animator untouched.
        /// </summary>
        public void StartGameFlow()
        {
            CurrentTutorialGamePhase = GetNextGamePhase();

            if (CurrentTutorialGamePhase == GameTutorialPhase.Completed)
            {
                return;
            }

            TryInvokeFirstTimeTutorialEvent();

            IsInGamePhase = true;
            GamePhaseStarted.SafeInvoke(CurrentTutorialGamePhase);
            // Rebind resets the animator so nothing left from a previous phase carries into the
            // new trigger; it is enabled before the trigger is set.
            _controllerAnimator.Rebind();
            _controllerAnimator.enabled = true;
            _controllerAnimator.TrySetTrigger(TutorialGamePhaseAnimatorHashes[CurrentTutorialGamePhase]);
        }

        /// <summary>
        /// For example, UpgradeAbility with the game track not Completed becomes
        /// WaitingForGamePhaseCompletion and sets "Lobby Phase 1.4".
        /// </summary>
        public void StartLobbyFlow()
        {
            CurrentTutorialLobbyPhase = GetNextLobbyPhase();

            if (CurrentTutorialLobbyPhase == LobbyTutorialPhase.Completed)
            {
                return;
            }

            IsInGamePhase = false;
            LobbyPhaseStarted.SafeInvoke(CurrentTutorialLobbyPhase);
            _controllerAnimator.Rebind();
            _controllerAnimator.enabled = true;
            _controllerAnimator.TrySetTrigger(TutorialLobbyPhaseAnimatorHashes[CurrentTutorialLobbyPhase]);
        }

        /// <summary>
        /// Outside the tutorial this does nothing. Each singleton is null-checked because it may
        /// not exist in the current scene. The phase values stay as they are, so the next Start
        /// call advances from them.
        /// </summary>
        public void TryStopTutorialFlow()
        {
            if (!IsTutorialActive)
            {
                return;
            }

            if (TutorialUiPointers.instance != null)
            {
                TutorialUiPointers.instance.StopHandpointerAnimation();
            }

            if (TutorialPopups.instance != null)
            {
                TutorialPopups.instance.CloseNarratorPopup();
            }

            if (TutorialStepBehaviour.Instance != null)
            {
                TutorialStepBehaviour.Instance.ForceStateExit();
            }

            _controllerAnimator.enabled = false;
        }

        /// <summary>
        /// Reads the next game phase without storing it. For example, current DefendCity gives
        /// PlayMonster and returns "Tutorial_Segment_4". When the current phase is PlayMonster or
        /// Completed, the next is Completed and the result is null.
        /// </summary>
        public static string GetTutorialSegment()
        {
            switch (GetNextGamePhase())
            {
                case GameTutorialPhase.PlaySoldier:
                    return "Tutorial_Segment_1";
                case GameTutorialPhase.PlayHelicopter:
                    return "Tutorial_Segment_2";
                case GameTutorialPhase.DefendCity:
                    return "Tutorial_Segment_3";
                case GameTutorialPhase.PlayMonster:
                    return "Tutorial_Segment_4";
                case GameTutorialPhase.New:
                case GameTutorialPhase.Completed:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// PlaySoldier and PlayHelicopter both lead to DefendCity; Completed maps to itself, so
        /// repeated calls stay there.
        /// </summary>
        private static GameTutorialPhase GetNextGamePhase()
        {
            switch (CurrentTutorialGamePhase)
            {
                case GameTutorialPhase.New:
                    return GameTutorialPhase.PlaySoldier;
                case GameTutorialPhase.PlaySoldier:
                case GameTutorialPhase.PlayHelicopter:
                    return GameTutorialPhase.DefendCity;
                case GameTutorialPhase.DefendCity:
                    return GameTutorialPhase.PlayMonster;
                case GameTutorialPhase.PlayMonster:
                case GameTutorialPhase.Completed:
                    return GameTutorialPhase.Completed;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static LobbyTutorialPhase GetNextLobbyPhase()
        {
            switch (CurrentTutorialLobbyPhase)
            {
                case LobbyTutorialPhase.New:
                    return LobbyTutorialPhase.UnlockTutorialChest;
                case LobbyTutorialPhase.UnlockTutorialChest:
                    return LobbyTutorialPhase.UpgradeAbility;
                case LobbyTutorialPhase.UpgradeAbility:
                case LobbyTutorialPhase.WaitingForGamePhaseCompletion:
                    // The lobby waits in WaitingForGamePhaseCompletion until the game track is
                    // Completed, and only then moves to UnlockMonsterChest.
                    return CurrentTutorialGamePhase == GameTutorialPhase.Completed 
                        ? LobbyTutorialPhase.UnlockMonsterChest 
                        : LobbyTutorialPhase.WaitingForGamePhaseCompletion;
                case LobbyTutorialPhase.UnlockMonsterChest:
                case LobbyTutorialPhase.Completed:
                    return LobbyTutorialPhase.Completed;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
