using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using UnityEngine;

/// <summary>
/// Keeps track of all mobile controls.
/// </summary>
public class ControlManager : MonoSingleton<ControlManager>
{
    /// <summary>
    /// GameObjects holding all controls.
    /// </summary>
    [SerializeField]
    private GameObject _mobileControls;

    /// <summary>
    /// GameObjects holding only fire buttons.
    /// </summary>
    [SerializeField]
    private GameObject _fireControls;

    /// <summary>
    /// The joystick to move the player.
    /// </summary>
    [SerializeField]
    private UltimateJoystick _movementJoystick;

    /// <summary>
    /// The joystick to aim the player's fire.
    /// </summary>
    [SerializeField]
    private UltimateJoystick _attackJoystick;

    /// <summary>
    /// All ability cooldown buttons. Length is the max number of allowed abilities for the player.
    /// </summary>
    [SerializeField]
    private AbilityCooldownButton[] _abilityButtons;

    #region Member Variables

    private bool _isMobileControlsEnabled;

    //Holds the mobile controls canvas component for activating and deactivating the controls
    private Canvas _mobileControlsCanvas;

    #endregion

    #region Properties

    public bool IsMobileControls { get; private set; }

    public AbilityCooldownButton[] AbilityButtons
    {
        get { return _abilityButtons; }
    }

    public bool IsMobileControlsEnabled
    {
        get { return _isMobileControlsEnabled; }
    }

    public bool IsFireButton { get; private set; }

    public bool IsFireButtonClicked
    {
        // Index 0 is read without a length check, so _abilityButtons needs at least one entry.
        get { return _abilityButtons[0].IsClicked; }
    }

    public bool IsSecondaryFireButtonClicked
    {
        // Secondary and tertiary are length-checked, so shorter button arrays read false.
        get { return _abilityButtons.Length > 1 && _abilityButtons[1].IsClicked; }
    }

    public bool IsTertiaryFireButtonClicked
    {
        get { return _abilityButtons.Length > 2 && _abilityButtons[2].IsClicked; }
    }

    public UltimateJoystick MovementJoystick
    {
        get { return _movementJoystick; }
    }

    public UltimateJoystick AttackJoystick
    {
        get { return _attackJoystick; }
    }

    #endregion

    protected override void InternalInit()
    {
        // _mobileControls must carry a Canvas; the joystick and enable/disable methods toggle it.
        _mobileControlsCanvas = _mobileControls.GetComponent<Canvas>();
    }

    #region Player Events

    private void OnRoundOverClient(RoundOverData roundOverData)
    {
        DisableMobileControls();
    }

    private void OnLocalUnitSpawned()
    {
        EnableMobileControls();

        // This needs Me and its Unit to be set. DamageableOnDied unsubscribes itself, so each
        // spawned unit holds one handler until death.
        PlayerControllerClient.Me.Unit.Damageable.Died += DamageableOnDied;
    }

    private void DamageableOnDied(Damageable damageable)
    {
        damageable.Died -= DamageableOnDied;
        DisableMobileControls();
    }

    private void OnTapListeningStartedClient(BaseUnit ownerBaseUnit)
    {
        // Only the local player's own tap listening hides the controls; other units' events are
        // ignored.
        if (!WelrenexNetworkManager.IsClient || PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null ||
            ownerBaseUnit != PlayerControllerClient.Me.Unit)
        {
            return;
        }

        SetMovementJoystick(false);
        SetAbilityButtonsVisibility(false);
    }

    private void OnTapListeningEndedClient(BaseUnit ownerBaseUnit)
    {
        if (!WelrenexNetworkManager.IsClient || PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null ||
            ownerBaseUnit != PlayerControllerClient.Me.Unit)
        {
            return;
        }

        SetMovementJoystick(true);
        SetAbilityButtonsVisibility(true);
    }

    #endregion

    /// <summary>
    /// Controls all 3 ability buttons visibility(Fire control, secondary and tertiary ability).
    /// </summary>
    public void SetAbilityButtonsVisibility(bool isVisible)
    {
        for (int i = 0, iLength = _abilityButtons.Length; i < iLength; i++)
        {
            SetAbilityButtonVisibility(i, isVisible);
        }
    }

    /// <summary>
    /// Controls all 3 ability buttons clickability and playing icon fill animation(Fire control, secondary and tertiary ability).
    /// </summary>
    public void SetAbilityButtons(bool isActive)
    {
        for (int i = 0, iLength = _abilityButtons.Length; i < iLength; i++)
        {
            SetAbilityButton(i, isActive);
        }
    }

    /// <summary>
    /// Activates or deactivates the fire controls game object.
    /// </summary>
    public void SetFireControls(bool isActive)
    {
        _fireControls.gameObject.SetActive(isActive);
    }

    /// <summary>
    /// Controls the movement joystick's clickability, fading and drag functionality.
    /// </summary>
    public void SetMovementJoystick(bool isActive)
    {
        // This toggles the whole controls canvas, not just this joystick. It can only be turned on
        // while mobile controls are enabled.
        _mobileControlsCanvas.enabled = _isMobileControlsEnabled ? isActive : false;

        // If the controls are disabled, alpha is 0 and if they are active the alpha is 1.
        MovementJoystick.JoytstickCanvasGroup.alpha = isActive ? 1 : 0;

        // If the controls are disabled, they are not interactable.
        MovementJoystick.JoytstickCanvasGroup.interactable = isActive;

        // If the controls are disabled, they do not block raycasts, if active they do.
        MovementJoystick.JoytstickCanvasGroup.blocksRaycasts = isActive;

        // When the joystick is set off.
        if (!isActive)
        {
            // Reset it to its default position.
            MovementJoystick.ResetJoystick();
        }
    }

    /// <summary>
    /// Controls the attack joystick's clickability, fading and drag functionality.
    /// </summary>
    public void SetAttackJoystick(bool isActive)
    {
        _mobileControlsCanvas.enabled = _isMobileControlsEnabled ? isActive : false;

        // If the controls are disabled, alpha is 0 and if they are active the alpha is 1.
        AttackJoystick.JoytstickCanvasGroup.alpha = isActive ? 1 : 0;

        // If the controls are disabled, they are not interactable.
        AttackJoystick.JoytstickCanvasGroup.interactable = isActive;

        // If the controls are disabled, they do not block raycasts, if active they do.
        AttackJoystick.JoytstickCanvasGroup.blocksRaycasts = isActive;

        // When the joystick is set off.
        if (!isActive)
        {
            // Reset it to its default position.
            AttackJoystick.ResetJoystick();
        }
    }

    /// <summary>
    /// Enables the specified ability button at the given index.
    /// </summary>
    public void SetAbilityButton(int index, bool isActive)
    {
        // Out-of-range indices and empty slots are ignored.
        var abilityButton = index < AbilityButtons.Length && index >= 0 ? AbilityButtons[index] : null;

        if (abilityButton == null)
        {
            return;
        }

        abilityButton.SetActive(isActive);
    }

    public void SetAbilityButtonVisibility(int index, bool isVisible)
    {
        var abilityButton = index < AbilityButtons.Length && index >= 0 ? AbilityButtons[index] : null;

        if (abilityButton == null)
        {
            return;
        }

        abilityButton.SetVisibility(isVisible);
    }

    public void SetupAbilityButtons(List<BaseAbility> abilities)
    {
        if (abilities == null)
        {
            return;
        }

        // Clear all of them because we can have less weapons than control ability buttons.
        foreach (var abilityButton in _abilityButtons)
        {
            abilityButton.Clear();
        }

        // Binding abilities switches to fire-button mode. The attack stick is hidden and
        // IsFireButton is set, which the mobile firing angle reads.
        _attackJoystick.gameObject.SetActive(false);
        IsFireButton = true;

        // abilities.Count must not exceed _abilityButtons.Length; the index is not checked.
        for (int i = 0; i < abilities.Count; i++)
        {
            var ability = abilities[i];
            var abilityButton = _abilityButtons[i];
            abilityButton.BindToAbility(ability);
            abilityButton.SetActive(true);
        }
    }

    public void ClearAbilityButtons()
    {
        foreach (var abilityButton in _abilityButtons)
        {
            abilityButton.Clear();
        }

        _attackJoystick.gameObject.SetActive(false);
        IsFireButton = true;
    }

    public void SetupAbilityButton(BaseAbility ability, int abilityIndex)
    {
        if (ability == null)
        {
            return;
        }

        // abilityIndex is not range-checked, unlike in SetAbilityButton.
        var abilityButton = _abilityButtons[abilityIndex];
        abilityButton.Clear();
        abilityButton.BindToAbility(ability);
        abilityButton.SetActive(true);
    }

    /// <summary>
    /// Allows movement and aim.
    /// </summary>
    public void SetDualSticks()
    {
        // This is the inverse of fire-button mode: the attack stick is shown and every ability
        // button is inactive.
        _attackJoystick.gameObject.SetActive(true);
        foreach (var abilityButton in _abilityButtons)
        {
            abilityButton.SetActive(false);
        }
        IsFireButton = false;
    }

    public void SetMobileControls()
    {
        // The flag is set first so the guard in DisableMobileControls passes. The controls become
        // active objects but stay hidden until EnableMobileControls.
        IsMobileControls = true;
        _mobileControls.SetActive(true);
        DisableMobileControls();
    }

    private void EnableMobileControls()
    {
        // Enable and disable do nothing until SetMobileControls has been called.
        if (!IsMobileControls)
        {
            return;
        }

        // This flag gates whether the joystick setters may show the canvas.
        _isMobileControlsEnabled = true;
        _mobileControlsCanvas.enabled = true;
        SetAbilityButtons(true);

        Debug.Log("ENABLED MOBILE CONTROLS CALLED");
    }

    private void DisableMobileControls()
    {
        if (!IsMobileControls)
        {
            return;
        }

        _isMobileControlsEnabled = false;
        _mobileControlsCanvas.enabled = false;
        SetAbilityButtons(false);

        Debug.Log("DISABLE MOBILE CONTROLS CALLED");
    }
}
