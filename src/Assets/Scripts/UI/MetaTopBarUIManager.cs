using System;
using Analytics.Events.Objects;
using Assets.Scripts.UI.MetaTopBar;
using Cobra.Scripts.UI.Store;
using UnityEngine;
using UnityEngine.UI;

// The meta top bar: the balance, the pre-game timer, and the buttons that switch the meta screens
// (store, monstery, lobby, armory, leaderboards). Every screen listens to ChangeInMetaScreen.
public class MetaTopBarUIManager : MonoSingleton<MetaTopBarUIManager>
{
    #region Inspector

    [SerializeField]
    private BalanceUI _balanceUi;

    [Tooltip("The text counting down the time left before the round starts")]
    [SerializeField]
    private Text _timerText;

    #endregion

    #region Events

    public event Action<MetaScreenType, TriggeredByData, ScreenNavigationData> ChangeInMetaScreen;

    public event Action<StoreItemType> ScrollToShopRequested;

    #endregion

    #region Properties

    public BalanceUI BalanceUi { get { return _balanceUi; } }

    public MetaScreenType CurrentMetaScreenType { get; private set; }

    #endregion

    private float _preGameEndTime;

    #region MonoBehaviour

    protected override void InternalInit()
    {
        CurrentMetaScreenType = MetaScreenType.Lobby;
    }

    private void Update()
    {
        if (_timerText == null || !_timerText.gameObject.activeSelf)
        {
            return;
        }

        _timerText.text = Mathf.CeilToInt(Mathf.Max(0f, _preGameEndTime - Time.time)).ToString();
    }

    #endregion

    #region Functions

    public void SetMetaScreenType(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData = null)
    {
        if (metaScreenType == CurrentMetaScreenType)
        {
            var openStoreNavigationData = navigationData as BaseOpenStoreNavigationData;
            if (openStoreNavigationData != null)
            {
                ScrollToShopRequested.SafeInvoke(openStoreNavigationData.StoreTypeToOpen);
            }
            return;
        }

        CurrentMetaScreenType = metaScreenType;
        ChangeInMetaScreen.SafeInvoke(metaScreenType, triggeredByData, navigationData);
    }

    // Wired to each top bar button, with the number of its MetaScreenType
    public void OnClickedMetaScreenButton(int metaScreenType)
    {
        SetMetaScreenType((MetaScreenType)metaScreenType, null, new ScreenNavigationData(NavigationTrigger.TopBarButton));
    }

    // Wired to the coins and gems buttons of the balance, with the number of their StoreItemType
    public void OnClickedCurrencyButton(int storeItemType)
    {
        SetMetaScreenType(MetaScreenType.Store, null, new CurrencyButtonNavigationData((StoreItemType)storeItemType));
    }

    public void SetVisibility(bool isVisible)
    {
        gameObject.SetActive(isVisible);
    }

    public void SetTimerTextVisibility(bool isVisible)
    {
        _timerText.gameObject.SetActive(isVisible);
    }

    public void SavePreGameTime(float preGameDuration)
    {
        _preGameEndTime = Time.time + preGameDuration;
    }

    #endregion
}
