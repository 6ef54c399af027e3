// The scenes of the build, as the player's scene files would hold them (scenes are engine data, not code): each
// build callback creates the scene's objects with their serialized fields set before Awake. A field the scene sets
// to one of its objects gets a plain object made for it; the few inspector wirings the flow uses (button clicks to
// their handlers) are set as the scene file sets them.
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class PlayerScenes
{
    private const int FieldDepth = 3;

    public static void Register()
    {
        EngineLoop.RegisterScene(Scenes.Preloader, "Preloader", BuildPreloader);
        EngineLoop.RegisterScene(Scenes.Lobby, "Lobby", BuildLobby);
        EngineLoop.RegisterScene(Scenes.SharedElements, "SharedElements", BuildSharedElements);
        EngineLoop.RegisterScene(Scenes.TutorialElements, "TutorialElements", BuildTutorialElements);
        EngineLoop.RegisterScene(Scenes.TouchTrap, "TouchTrap", BuildTouchTrap);

        // The round's scenes, which the flow loads for the tutorial round; their objects are the game round's.
        EngineLoop.RegisterScene(Scenes.Game, "Game");
        EngineLoop.RegisterScene(Scenes.ScoreScreen, "ScoreScreen");

        // The tutorial's completion popup and the lobby's extra panels.
        EngineLoop.RegisterScene(Scenes.TutorialCompletionPopup, "TutorialCompletionPopup", BuildTutorialCompletionPopup);
        EngineLoop.RegisterScene(Scenes.LobbyScreenExtras, "LobbyScreenExtras", BuildLobbyScreenExtras);
    }

    // Scene 0: the loading screen and its flow.
    private static void BuildPreloader(Scene scene)
    {
        var canvas = Inactive("PreloaderCanvas", null);
        canvas.AddComponent<Canvas>();
        Add<PreloaderFlow>(canvas, ("_canvasGroup", canvas.AddComponent<CanvasGroup>()));
        canvas.SetActive(true);
    }

    // Loaded by the preloader before it logs in and never unloaded: the touch trap and the meta top bar (balance,
    // screen buttons and their notification badges), which the login already updates and which shows over the lobby.
    private static void BuildTouchTrap(Scene scene)
    {
        var overlay = Inactive("TouchTrapCanvas", null);
        overlay.AddComponent<Canvas>();
        Inactive("TouchTrap", overlay.transform).AddComponent<Image>();
        var topBar = Inactive("MetaTopBar", overlay.transform);
        Add<MetaTopBarUIManager>(topBar);
        Add<MetaTopBarNotificationManager>(topBar);
        topBar.SetActive(true);
        overlay.SetActive(true);
    }

    // Scene 1 (Scenes.Type.Menu): the lobby screen.
    private static void BuildLobby(Scene scene)
    {
        var canvas = Inactive("LobbyCanvas", null);
        canvas.AddComponent<Canvas>();
        Add<LobbyUiManager>(Inactive("LobbyUiManager", canvas.transform)).gameObject.SetActive(true);
        var lobbyUi = Add<LobbyUI>(Inactive("LobbyUI", canvas.transform));
        Get<Button>(lobbyUi, "_playButton").onClick.AddListener(lobbyUi.OnClickedBattle);
        lobbyUi.gameObject.SetActive(true);
        canvas.SetActive(true);
    }

    // Scene 3: what the lobby and the game share, here the popups: the manager over its container, whose shared
    // buttons call the manager, and the basic text popup among the container's popups.
    private static void BuildSharedElements(Scene scene)
    {
        var root = Inactive("PopupCanvas", null);
        root.AddComponent<Canvas>();
        var container = Inactive("PopupContainer", root.transform);
        Add<BasicTextPopup>(Inactive("BasicTextPopup", container.transform));
        var popupManager = Add<PopupManager>(root, ("_popupContainer", container),
            ("_titleText", Text(container, "Title")), ("_contentText", Text(container, "Content")));
        Wire(popupManager, "_closeButton", popupManager.Close);
        Wire(popupManager, "_confirmButton", popupManager.ConfirmClicked);
        Get<Button>(popupManager, "_bodyButton").onClick.AddListener(popupManager.Close);
        Get<Button>(popupManager, "_backgroundBody").onClick.AddListener(popupManager.BackgroundClose);
        var yesNo = Get<GameObject>(popupManager, "_yesNoButtonContainer");
        NewButton(yesNo, "Yes", popupManager.OnYesClicked);
        NewButton(yesNo, "No", popupManager.OnNoClicked);
        container.SetActive(true);
        root.SetActive(true);
    }

    // Scene 5 (MetaScenes.Tutorial): the tutorial's flow controller, whose Animator runs the tutorial's state machine
    // (the controller asset in Resources/Tutorial), with the hand pointer and the narrator popups its steps use.
    private static void BuildTutorialElements(Scene scene)
    {
        var flow = Add<TutorialFlowManager>(Inactive("TutorialFlowManager", null));
        flow.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Tutorial/TutorialFlowController");
        flow.gameObject.SetActive(true);
        var canvas = Inactive("TutorialCanvas", null);
        canvas.AddComponent<Canvas>();
        Add<TutorialUiPointers>(Inactive("TutorialUiPointers", canvas.transform)).gameObject.SetActive(true);
        Add<TutorialPopups>(Inactive("TutorialPopups", canvas.transform)).gameObject.SetActive(true);
        canvas.SetActive(true);
    }

    // Scene 9 (SceneLayer.MenuPopup): the popup that closes the tutorial.
    private static void BuildTutorialCompletionPopup(Scene scene)
    {
        Add<TutorialCompletionPopup>(Inactive("TutorialCompletionPopup", null)).gameObject.SetActive(true);
    }

    // Scene 10: the lobby's extra panels, the settings panel (its texts) and the debug panel (each hides itself until
    // shown).
    private static void BuildLobbyScreenExtras(Scene scene)
    {
        var canvas = Inactive("LobbyScreenExtrasCanvas", null);
        canvas.AddComponent<Canvas>();
        var settings = Inactive("SettingsPanel", canvas.transform);
        Add<SettingsPanelUI>(settings, ("_nameText", Text(settings, "Name")), ("_socialNetworkNameText", Text(settings, "SocialNetworkName")),
            ("_socialNetworkButtonText", Text(settings, "SocialNetworkButton"))).gameObject.SetActive(true);
        Add<global::UI.DebugPanelUI>(Inactive("DebugPanel", canvas.transform)).gameObject.SetActive(true);
        canvas.SetActive(true);
    }

    #region Scene objects

    private static GameObject Inactive(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }

        return go;
    }

    private static TextAdapter Text(GameObject parent, string name)
    {
        var go = Inactive(name, parent.transform);
        go.AddComponent<Text>();
        var adapter = go.AddComponent<TextAdapter>();
        go.SetActive(true);
        return adapter;
    }

    private static void NewButton(GameObject parent, string name, UnityAction onClick)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<Button>().onClick.AddListener(onClick);
    }

    // The object in a GameObject field of the component becomes a button whose click calls the handler.
    private static void Wire(Component component, string field, UnityAction onClick)
    {
        Get<GameObject>(component, field).AddComponent<Button>().onClick.AddListener(onClick);
    }

    private static T Get<T>(Component component, string field) where T : class
    {
        return (T)FieldOf(component.GetType(), field).GetValue(component);
    }

    // Adds the component to an (inactive) object, sets the given serialized fields and fills the others as a scene
    // file holds them: no serialized string, array or list is null, a serializable class is made, and an engine-object
    // field refers to an object of the scene (a child made for it, its own fields filled the same way).
    private static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        var component = go.GetComponent<T>() ?? go.AddComponent<T>();
        foreach (var (field, value) in fields)
        {
            FieldOf(typeof(T), field).SetValue(component, value);
        }

        Fill(component, FieldDepth);
        return component;
    }

    private static void Fill(Component component, int depth)
    {
        foreach (var field in SerializedFields(component.GetType()))
        {
            if (field.GetValue(component) == null)
            {
                field.SetValue(component, Made(field.FieldType, component.transform, field.Name.TrimStart('_'), depth));
            }
        }
    }

    private static object Made(Type type, Transform parent, string name, int depth)
    {
        if (type == typeof(string))
        {
            return string.Empty;
        }

        if (type.IsArray)
        {
            return Array.CreateInstance(type.GetElementType(), 0);
        }

        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            return Activator.CreateInstance(type);
        }

        if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
        {
            if (depth == 0 || type.IsAbstract)
            {
                return null;
            }

            var go = Inactive(name, parent);
            object made = go;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                made = type == typeof(RectTransform) ? go.AddComponent<RectTransform>() : go.transform;
            }
            else if (type != typeof(GameObject))
            {
                var component = go.AddComponent(type);
                if (IsGameType(type))
                {
                    Fill(component, depth - 1);
                }

                made = component;
            }

            go.SetActive(true);
            return made;
        }

        if (!typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type) && type.IsClass
            && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
        {
            return Activator.CreateInstance(type);
        }

        return null;
    }

    private static bool IsGameType(Type type)
    {
        return type.Assembly == typeof(PreloaderFlow).Assembly;
    }

    private static IEnumerable<FieldInfo> SerializedFields(Type type)
    {
        for (var t = type; t != null && IsGameType(t); t = t.BaseType)
        {
            foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false)
                    && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                {
                    yield return field;
                }
            }
        }
    }

    private static FieldInfo FieldOf(Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                return field;
            }
        }

        throw new MissingFieldException(type.Name, name);
    }

    #endregion
}
