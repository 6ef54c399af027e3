/*
 * Drives a single ability-upgrade popup that shows cost, name, level, progress and icon, and lets
 * the player confirm or dismiss it. Awake keeps the first instance as the static Instance, and
 * Show and Hide act on that instance. Show fills the widgets, stores the success callback, raises
 * PopupOpened and ties Hide to the client round start, so a starting round closes the popup.
 */
using System;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.StateMachine.States;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Networking.Meta.Types;
using TMPro;
using Object = UnityEngine.Object;
#pragma warning disable 649

public class UpgradeAbilityPopup : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _upgradeCostText;
    [SerializeField]
    private TextMeshProUGUI _abilityName;
    [SerializeField]
    private TextMeshProUGUI _upgradeProgressBarText;
    [SerializeField]
    private Slider _upgradeProgressBar;
    [SerializeField]
    private TextMeshProUGUI _abilityLevel;
    [SerializeField]
    private Image _abilityIcon;
    /// <summary>
    /// Set by Show and run by Upgrade; each Show replaces the previous callback.
    /// </summary>
    private Action _callback;

    public static UpgradeAbilityPopup Instance { get; private set; }
    public event Action PopupOpened;
    public event Action PopupClosed;
    public event Action UpgradeConfirmed;

    public void Show(UpgradeAbilityData upgradeAbilityData, Action successCallback)
    {
        Instance._upgradeCostText.text = upgradeAbilityData.UpgradeCost.ToString();
        Instance._abilityName.text = DisplayNameManager.instance.GetAbilityName(upgradeAbilityData.AbilityType);
        Instance._abilityLevel.text = $"Level {upgradeAbilityData.AbilityLevel}";
        Instance._upgradeProgressBar.maxValue = upgradeAbilityData.UpgradeProgressMax;
        // The slider is capped at the maximum but the label is not: current 12 and max 10 give a
        // full bar with the text "12/10".
        Instance._upgradeProgressBar.value = Mathf.Min(upgradeAbilityData.UpgradeProgressCurrent, upgradeAbilityData.UpgradeProgressMax);
        Instance._upgradeProgressBarText.text = upgradeAbilityData.UpgradeProgressCurrent + "/" + upgradeAbilityData.UpgradeProgressMax;
        Instance._abilityIcon.sprite = upgradeAbilityData.AbilityIcon;
        Instance._callback = successCallback;
        Instance.gameObject.SetActive(true);
        PopupOpened.SafeInvoke();
        SubscribeToRoundStarted();
    }

    private void SubscribeToRoundStarted()
    {
        // Removing before adding keeps Hide subscribed only once, however often Show is called.
        GameRunningState.RoundStartedClient -= Hide;
        GameRunningState.RoundStartedClient += Hide;
    }

    public void Hide()
    {
        // Unsubscribes on every hide so a later round start does not act on a popup that is
        // already closed.
        GameRunningState.RoundStartedClient -= Hide;
        Instance.gameObject.SetActive(false);
    }

    public void Close()
    {
        Hide();
        // Close raises PopupClosed only, while Upgrade runs the callback and raises
        // UpgradeConfirmed instead; both end hidden.
        PopupClosed.SafeInvoke();
    }

    public void Upgrade()
    {
        _callback.SafeInvoke();
        UpgradeConfirmed.SafeInvoke();
        Hide();
    }

    void Awake()
    {
        // A second copy destroys its own GameObject and leaves Instance pointing at the first.
        if (Instance != null && Instance != this)
        {
            Object.Destroy(gameObject);
            return;
        }

        Instance = this;
        Hide();
    }

    void OnDestroy()
    {
        // Clears subscribers and the static round-start handler so nothing calls into the
        // destroyed popup.
        PopupOpened = null;
        PopupClosed = null;
        UpgradeConfirmed = null;
        _callback = null;
        GameRunningState.RoundStartedClient -= Hide;
    }
}
