/*
 * Base for per-platform input readers: subclasses build the raw command in InternalGetInput, and
 * GetInput adds the fields shared by every platform. While an
 * ActivatedTapArtilleryProjectileWeapon is listening for a tap, static events set
 * IsListeningToTap. That flag decides whether a touch over an ability button is reported in
 * IsOverUiElement.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class BasePlayerInputController : MonoBehaviour
{
    #region Fields

    protected PlayerControllerClient PlayerController;
    protected bool IsListeningToTap { get; private set; }

    #endregion

    #region Private

    #region Unity Methods

    protected void Awake()
    {
        PlayerController = GetComponent<PlayerControllerClient>();
        if (PlayerController == null)
        {
            Debug.LogWarning("BasePlayerInputController with no player controller attached.", gameObject);
            // Without a PlayerControllerClient the component is disabled, yet InternalInit still
            // runs, so the event subscriptions and subclass setup still happen.
            enabled = false;
        }
        InternalInit();
    }

    protected void OnDestroy()
    {
        // The events are static, so unsubscribing here stops them from holding and calling a
        // destroyed controller.
        InternalOnDestroy();
    }

    #endregion

    #region Tap Listening

    protected virtual void InternalInit()
    {
        ActivatedTapArtilleryProjectileWeapon.OnTapListeningStartedClient += OnTapListeningStartedClient;
        ActivatedTapArtilleryProjectileWeapon.OnTapListeningEndedClient += OnTapListeningEndedClient;
    }

    protected virtual void InternalOnDestroy()
    {
        ActivatedTapArtilleryProjectileWeapon.OnTapListeningStartedClient -= OnTapListeningStartedClient;
        ActivatedTapArtilleryProjectileWeapon.OnTapListeningEndedClient -= OnTapListeningEndedClient;
    }

    private void OnTapListeningStartedClient(BaseUnit baseUnit)
    {
        IsListeningToTap = true;
    }

    private void OnTapListeningEndedClient(BaseUnit baseUnit)
    {
        IsListeningToTap = false;
    }

    #endregion

    #endregion

    #region Public

    public PlayerInputCommandInput GetInput()
    {
        PlayerInputCommandInput input = InternalGetInput();
        // An active artillery crosshair overrides Target with its position; otherwise Target keeps
        // whatever InternalGetInput set.
        if (ArtilleryCrosshair.MyCrosshair != null && ArtilleryCrosshair.MyCrosshair.gameObject.activeSelf)
        {
            input.Target = ArtilleryCrosshair.MyCrosshair.transform.position.ToVector2();
        }

        // True only in the frame the first mouse button goes down.
        input.DidTap = Input.GetMouseButtonDown(0);
        // The condition short-circuits, so the UI raycast runs only while a tap is being awaited.
        input.IsOverUiElement = IsListeningToTap && IsTouchOverUiElement();
        return input;
    }

    #endregion

    protected abstract PlayerInputCommandInput InternalGetInput();

    #region UI

    private bool IsTouchOverUiElement()
    {
        if (Input.touchCount <= 0)
        {
            return false;
        }

        // The pointer position comes from Input.mousePosition rather than from a Touch, and the
        // touch count only gates the check.
        PointerEventData eventData = new PointerEventData(EventSystem.current)
        {
            position = new Vector2(Input.mousePosition.x, Input.mousePosition.y)
        };

        var results = new System.Collections.Generic.List<RaycastResult>();

        EventSystem.current.RaycastAll(eventData, results);

        return ValidateAbilityButtonClick(results);
    }

    private bool ValidateAbilityButtonClick(System.Collections.Generic.List<RaycastResult> results)
    {
        //check to see if anything in the list of things we tapped is an ability button
        for (int i = 0; i < results.Count; i++)
        {
            // Any hit carrying AbilityButtonClickMask counts, and an empty result list returns
            // false.
            AbilityButtonClickMask abilityButton = results[i].gameObject.GetComponent<AbilityButtonClickMask>();
            if (abilityButton != null)
            {
                return true;
            }
        }
        return false;
    }

    #endregion
}
