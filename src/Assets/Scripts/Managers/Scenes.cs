/*
 * Static scene-flow helper that names the build indices and switches between the preloader and the
 * game by loading and unloading scenes additively. LoadScene picks a path, and each path starts a
 * coroutine on JBMonoHelper.HelperGameObject. That coroutine closes popups or stops the tutorial,
 * loads the target scene additively, makes it active and unloads a fixed list of other scenes. Two
 * static flags, one per direction, turn a second request for the same direction into a no-op while
 * the first is still running.
 */
using System;
using System.Collections;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using MideRel.Utils;
using RSG;
using Types;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
    /// <summary>
    /// These values are build indices passed straight to SceneManager, so they must match the order
    /// of scenes in the build settings.
    /// </summary>
    public const int Preloader = 0;
    public const int Lobby = 1;
    public const int Game = 2;
    public const int SharedElements = 3;
    public const int Store = 4;
    public const int TutorialElements = 5;
    public const int TopBar = 6;
    public const int UnlockChest = 7;
    public const int ArmorySprites = 8;
    public const int TutorialCompletionPopup = 9;
    public const int LobbyScreenExtras = 10;
    public const int StoreAnimations = 11;
    public const int ScoreScreen = 12;
    public const int TouchTrap = 13;

    // The same build indices under the names PreloaderFlow uses.
    public static class Type
    {
        public const int Preloader = Scenes.Preloader;
        public const int Menu = Lobby;
        public const int TouchTrap = Scenes.TouchTrap;
    }

    private static bool _isReturningToPreloader;
    private static bool _isLoadingGame;

    /// <summary>
    /// Only Preloader and Game are handled; any other CobraSceneType throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static Coroutine LoadScene(CobraSceneType cobraScene)
    {
        switch (cobraScene)
        {
            case CobraSceneType.Preloader:
                return ReturnToPeloaderScene();
            case CobraSceneType.Game:
                return LoadOrReloadGameScene();
            default:
                throw new ArgumentOutOfRangeException("cobraScene", cobraScene, null);
        }
    }

    /// <summary>
    /// Check if the game scene is loaded already.
    ///   1) Yes it is: Unloading the game scene and reloading it again, this will take you to the hangar screen.
    ///   2) No it isn't: Load the game scene (with some other scenes) and move on.
    /// </summary>
    private static Coroutine LoadOrReloadGameScene()
    {
        int currentBuildIndex = SceneManager.GetActiveScene().buildIndex;

        // Build index 2 is Game: if the game is already the active scene it is reloaded, otherwise
        // it is loaded and the current active scene is queued for unloading.
        switch (currentBuildIndex)
        {
            case 2:
                return ReloadGameScene();

            default:
                return LoadGameScene(currentBuildIndex);
        }
    }

    /// <summary>
    /// Fully reload the game scene and its dependencies.
    /// </summary>
    private static Coroutine ReloadGameScene()
    {
        // Returns null instead of a coroutine when Game is not loaded, so callers can get a null
        // result; LoadGameScene does the same when Game is already loaded.
        if (!SceneUtil.IsSceneLoaded(Game))
        {
            return null;
        }

        if (PlayerControllerClient.Me != null)
        {
            PlayerControllerClient.Me.ForceClientDisconnect(true);
        }

        return JBMonoHelper.HelperGameObject.StartCoroutine(InternalReloadGameScene());
    }

    private static Coroutine LoadGameScene(int activeSceneIndex)
    {
        if (SceneUtil.IsSceneLoaded(Game))
        {
            return null;
        }

        // Scenes that will be unloaded after the game scene is loaded
        int[] sceneIndicesToUnload = GameManager.ClientState == ClientStateType.UnitPreview
            ? new[] { Scenes.TutorialCompletionPopup, Preloader }
            : new[] { LobbyScreenExtras, Store, TutorialCompletionPopup, UnlockChest, Lobby, Preloader, activeSceneIndex };

        // In UnitPreview state only the tutorial popup and the preloader are unloaded; otherwise
        // the lobby-side scenes go too, along with the scene that was active when the call was
        // made.
        return JBMonoHelper.HelperGameObject.StartCoroutine(InternalLoadGameSceneAndUnloadScenes(sceneIndicesToUnload));
    }

    private static Coroutine ReturnToPeloaderScene()
    {
        // SharedElements, TopBar, TouchTrap, TutorialElements and StoreAnimations are not in this
        // list.
        int[] sceneIndicesToUnload = new[]
        {
            Store,
            LobbyScreenExtras,
            TutorialCompletionPopup,
            UnlockChest,
            ArmorySprites,
            ScoreScreen,
            Lobby,
            Game
        };

        if (PlayerControllerClient.Me != null)
        {
            PlayerControllerClient.Me.ForceClientDisconnect(true);
        }

        return JBMonoHelper.HelperGameObject.StartCoroutine(InternalReturnToPreloaderAndUnloadScenes(sceneIndicesToUnload));
    }

    private static IEnumerator InternalReloadGameScene()
    {
        // A reload requested while a game load or reload is running exits at once, and the caller
        // gets a coroutine that has already finished.
        if (_isLoadingGame)
        {
            yield break;
        }

        _isLoadingGame = true;

        ClosePopups();

        // Game is unloaded before it is loaded again, so only one copy exists; the load must
        // finish before SetActiveScene can find the scene by build index.
        yield return SceneUtil.UnloadScenes(Game);
        yield return SceneManager.LoadSceneAsync(Game, LoadSceneMode.Additive);

        SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(Game));

        _isLoadingGame = false;
    }

    private static IEnumerator InternalReturnToPreloaderAndUnloadScenes(int[] scenesToUnload)
    {
        if (_isReturningToPreloader)
        {
            yield break;
        }

        _isReturningToPreloader = true;

        ClosePopups();

        if (MonoSingleton<TutorialFlowManager>.instance != null)
        {
            MonoSingleton<TutorialFlowManager>.instance.TryStopTutorialFlow();
        }

        // Waits frame by frame for as long as the Preloader is the active scene, and only then
        // unloads anything.
        while (SceneManager.GetActiveScene().buildIndex == Preloader)
        {
            yield return null;
        }

        yield return SceneUtil.UnloadScenes(scenesToUnload);

        //Load the preloader scene
        yield return SceneManager.LoadSceneAsync(Preloader, LoadSceneMode.Additive);

        // The Preloader was loaded additively, so it has to be made active explicitly.
        SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(Preloader));

        _isReturningToPreloader = false;
    }

    private static IEnumerator InternalLoadGameSceneAndUnloadScenes(int[] scenesToUnload)
    {
        if (_isLoadingGame)
        {
            yield break;
        }

        _isLoadingGame = true;

        if (MonoSingleton<TutorialFlowManager>.instance != null)
        {
            MonoSingleton<TutorialFlowManager>.instance.TryStopTutorialFlow();
        }

        // SharedElements and ScoreScreen are loaded only when missing, and each load is followed
        // by one extra frame before the next one starts.
        if (!SceneUtil.IsSceneLoaded(SharedElements))
        {
            yield return SceneManager.LoadSceneAsync(SharedElements, LoadSceneMode.Additive);
            yield return null;
        }

        if (!SceneUtil.IsSceneLoaded(ScoreScreen))
        {
            yield return SceneManager.LoadSceneAsync(ScoreScreen, LoadSceneMode.Additive);
            yield return null;
        }

        //Load the game scene
        yield return SceneManager.LoadSceneAsync(Game, LoadSceneMode.Additive);

        //Setting the scene as active before loading lobby scene animations
        //fixes anti aliasing artifacts.
        SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(Game));

        //Unload the previous scenes
        yield return SceneUtil.UnloadScenes(scenesToUnload);

        _isLoadingGame = false;
    }

    /// <summary>
    /// Each UI singleton is null-checked because the scenes that own them may not be loaded at this
    /// point.
    /// </summary>
    private static void ClosePopups()
    {
        if (MonoSingleton<ArmoryUiManager>.instance != null)
        {
            MonoSingleton<ArmoryUiManager>.instance.Hide();
        }

        if (MonoSingleton<PopupManager>.instance != null)
        {
            MonoSingleton<PopupManager>.instance.Close(true, PopupTerminationType.ForcefullyClosed);
        }

        if (UpgradeAbilityPopup.Instance != null)
        {
            UpgradeAbilityPopup.Instance.Hide();
        }
    }
}
