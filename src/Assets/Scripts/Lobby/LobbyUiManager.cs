/*
 * Drives the lobby screen as a singleton. InternalInit loads the first build scene when no login
 * response exists, and subscribes to store redemption events. Start asks for a name when the
 * tutorial is off and none is set, then enters the lobby and shows the level-up and promotional
 * popups. DisplayLobby ties this object's visibility to the top bar's screen changes and fills the
 * chest buttons from the login response. A store purchase that returns a chest opens the chest
 * unlock screen and hides the lobby UI until that screen hides. InternalOnDestroy raises
 * ExitedLobby and removes the subscriptions.
 */
using System;
using Assets.Scripts.Lobby;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using MideRel.ServerComms;
using UI;

public class LobbyUiManager : MonoSingleton<LobbyUiManager>
{
  #region Inspector

  [Header("Screens")]
  [SerializeField]
  private EnterNameCanvas _enterNameCanvas;

  #endregion

  #region Events

  public static event Action EnteredLobby;
  public static event Action ExitedLobby;

  #endregion

  #region Properties

  public EnterNameCanvas EnterNameCanvas { get { return _enterNameCanvas; } }

  #endregion

  #region MonoBehaviour

  private void Start()
  {
    if (!StaticConfigurationManager.ClientConfiguration.TutorialEnabled && string.IsNullOrEmpty(MetaServerWrapper.LoginResponse.Name))
    {
      DisplaySetNamePopup();
    }

    DisplayLobby();
    TryShowUpgradePopup();
    // A null popup list becomes an empty array, so nothing is shown; otherwise each popup goes to
    // ShowPopup in list order.
    Array.ForEach(MetaServerWrapper.LoginResponse.PromotionalPopups ?? new Assets.Scripts.UI.PromotionalPopup.PromotionalPopupData[0], MonoSingleton<PromotionalPopupManager>.instance.ShowPopup);
    // the friends panel hides itself on its first frame; the popups are up before the tutorial's steps listen to them
    SceneUtil.EnsureScenesLoadAdditive(Scenes.LobbyScreenExtras, SceneDependency.MetaUi);
  }

  private void TryShowUpgradePopup()
  {
    var arenaUnlockData = MetaServerWrapper.LoginResponse.ArenaUnlocks;

    // Nothing is shown when the login reports no arena unlocks.
    if (arenaUnlockData == null)
      return;

    SceneUtil.EnsureScenesLoadAdditiveBeforeAction(delegate
    {
      MonoSingleton<LeveledUpPopup>.instance.ShowInLobby(arenaUnlockData);
    }, 3, 1);
  }
    
  protected override void InternalInit()
  {
    // LoadScene(0) loads the first scene in the build settings.
    if (MetaServerWrapper.LoginResponse == null)
      SceneManager.LoadScene(0);

    StoreManager.IapPackageRedeemed += OnIapPackageRedeemed;
    StoreManager.InnerStorePackageRedeemed += OnInnerStorePackageRedeemed;
  }

  private void OnInnerStorePackageRedeemed(Assets.Scripts.Networking.Meta.Objects.Store.InternalStorePackageData internalStorePackageData, BuyInnerPackageResponse buyInnerPackageResponse, Analytics.Events.Objects.TriggeredByData data)
  {
    // Only a successful purchase that carries nested chest data opens the chest unlock screen; a
    // null response or missing chest data shows nothing.
    if (buyInnerPackageResponse == null || !buyInnerPackageResponse.IsOk || buyInnerPackageResponse.ChestData == null || buyInnerPackageResponse.ChestData.ChestData == null)
    {
      return;
    }
    ShowChestUnlock(buyInnerPackageResponse.ChestData.ChestData);
  }

  private void OnIapPackageRedeemed(ProcessTransactionResponse processTransactionResponse)
  {
    // Uses the same guard as the inner store handler, applied to an in-app purchase result.
    if (processTransactionResponse == null || !processTransactionResponse.IsOk || processTransactionResponse.ChestData == null || processTransactionResponse.ChestData.ChestData == null)
    {
      return;
    }

    ShowChestUnlock(processTransactionResponse.ChestData.ChestData);
  }

  #endregion
  
  #region Functions

  public void DisplayLobby()
  {
    // Removing before adding keeps a single subscription when DisplayLobby runs more than once.
    MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
    MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;
    
    // The counter rises on every DisplayLobby call, before EnteredLobby listeners run.
    ClientSessionManager.EnterLobbyCounter++;
    EnteredLobby.SafeInvoke();

    SetupChests();
    TryShowLootGoblinChestOpenPopup();
  }

  // The chest slots and the daily chest buttons show the chests of the login
  private static void SetupChests()
  {
    // Each button type must exist in a loaded scene; FindObjectOfType returns null otherwise and
    // Setup would throw.
    MonoSingleton<ArmyChestButtonRow>.instance.Init(MetaServerWrapper.LoginResponse.Chests);
    FindObjectOfType<Assets.Scripts.Lobby.Chest_Buttons.FreeChestButton>().Setup(MetaServerWrapper.LoginResponse.FreeChest);
    FindObjectOfType<Assets.Scripts.Lobby.Chest_Buttons.CrownChestButton>().Setup(MetaServerWrapper.LoginResponse.CrownChest);
    FindObjectOfType<Assets.Scripts.Lobby.Chest_Buttons.MonsterChestButton>().Setup(MetaServerWrapper.LoginResponse.MonsterChest);
  }

  // LootGoblinPopup
  private static void TryShowLootGoblinChestOpenPopup()
  {
    // The loot chest popup opens only when a login response exists and flags that chest.
    if (MetaServerWrapper.LoginResponse == null || !MetaServerWrapper.LoginResponse.HasLGChest)
    {
      return;
    }

    SceneUtil.EnsureScenesLoadAdditiveBeforeAction(delegate
    {
      MonoSingleton<LootGoblinPopup>.instance.Show();
    }, 10);
  }

  public void ShowChestUnlock(Assets.Scripts.Networking.Meta.Objects.ChestData chestData)
  {
    ChestUnlockUi.Show(chestData).Done(() =>
    {
      // The subscription and the lobby hiding happen only after the promise from Show completes.
      MonoSingleton<ChestUnlockUi>.instance.VisibilityChanged += OnChestUnlockVisibilityChanged;
      MonoSingleton<Assets.Scripts.UI.LobbyUI>.instance.SetVisiblity(false);
    });
  }

  private void OnChestUnlockVisibilityChanged(bool isChestUnlockVisible)
  {
    // The handler removes itself on its first call, so only the first visibility change after
    // opening is handled. A change to hidden restores the lobby UI.
    MonoSingleton<ChestUnlockUi>.instance.VisibilityChanged -= OnChestUnlockVisibilityChanged;
    if (isChestUnlockVisible)
    {
      return;
    }
    MonoSingleton<Assets.Scripts.UI.LobbyUI>.instance.SetVisiblity(true);
  }

  public void DisplaySetNamePopup()
  {
    _enterNameCanvas.DisplaySetName();
  }

  public void OnChangeInMetaScreen(MetaScreenType metaScreenType, Analytics.Events.Objects.TriggeredByData triggeredByData, ScreenNavigationData navigationData)
  {
    // The lobby object stays active only while the top bar reports the Lobby screen.
    gameObject.SetActive(metaScreenType == MetaScreenType.Lobby);
  }

  #endregion

  protected override void InternalOnDestroy()
  {
    ExitedLobby.SafeInvoke();
    
    StoreManager.IapPackageRedeemed -= OnIapPackageRedeemed;
    StoreManager.InnerStorePackageRedeemed -= OnInnerStorePackageRedeemed;

    // The top bar subscription is removed only when a top bar instance is still found.
    if (MonoSingleton<MetaTopBarUIManager>.instance != null)
      MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
  }
  
  public void ShowDebugPanel()
  {
    SceneUtil.EnsureScenesLoadAdditiveBeforeAction(delegate
    {
      MonoSingleton<DebugPanelUI>.instance.OpenDebugPanel();
    }, 10);
  }
}
