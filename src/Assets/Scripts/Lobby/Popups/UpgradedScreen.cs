/*
 * Plays the post-upgrade reveal for one ability. Show resets state, fills the image, frame, name,
 * next level, progress text and attribute slots, then fires the show animation trigger.
 * RunProgressBarUpdatedNumber and ShowAttributes are public steps that tween the progress label
 * and slider toward their post-upgrade values and reveal the attribute slots one by one. A first
 * OnClick speeds up the animator and any tweens or delays started after it; a further click hides
 * the screen. The Animator is fetched in InternalInit and must be present before Show runs.
 */
using System;
using System.Collections;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
#pragma warning disable 649

[RequireComponent(typeof(Animator))]
public class UpgradedScreen : MonoSingleton<UpgradedScreen>
{
    /// <summary>
    /// Delays and tween times, each with a shorter variant that is chosen when a step starts after
    /// the screen has been clicked.
    /// </summary>
    private const float SPEED_UP_DELAY_BETWEEN_ATTRIBUTES = 0.01f;
    private const float DELAY_BETWEEN_ATTRIBUTES = 0.5f;
    private const float SPEED_UP_RUNNING_NUMBER_SPEED = 0.2f;
    private const float RUNNING_NUMBER_SPEED = 0.5f;
    /// <summary>
    /// Multiplier applied to this animator and to attribute animators once the screen is clicked.
    /// </summary>
    private const float ANIMATION_SPEED = 3f;

    [SerializeField] private Image _abilityImage;
    [SerializeField] private Image _abilityImageOutlineLeft;
    [SerializeField] private Image _abilityImageOutlineRight;
    [SerializeField] private Image _abilityFrameRightImage;
    [SerializeField] private Image _abilityFrameLeftImage;
    [SerializeField] private Image _abilityFrameBackground;
    [SerializeField] private ArmoryAbilityAttribute[] _armoryAbilityAttributesPlaceHolder;
    [SerializeField] private TextMeshProUGUI _abilityName;
    [SerializeField] private TextMeshProUGUI _abilityLevel;
    [SerializeField] private TextMeshProUGUI _progressBarText;
    [SerializeField] private GameObject _screenContainer;
    [SerializeField] private Slider _progressSlider;

    private bool _screenClicked;
    private bool _hasFinishedAnimations;
    private int _upgradeProgressMax;
    private int _upgradeProgressCurrent;
    /// <summary>
    /// Progress left over once the upgrade has used up the old maximum, for example 15 - 10 = 5.
    /// </summary>
    private int _upgradeProgressBarAfterUpgrade;
    private int _numberOfAttributes;
    private Animator _animator;
    private AbilityType _abilityType;

    public event Action ScreenClosed;


    public void Show(UpgradeAbilityData upgradeAbilityData)
    {
        ResetScreen();
        Setup(upgradeAbilityData);
        _animator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ShowUpgradedScreen);
    }

    private void ResetScreen()
    {
        _hasFinishedAnimations = false;
        _screenClicked = false;
        // The bar starts full, because RunProgressBarUpdatedNumber tweens the slider down from
        // maxValue.
        _progressSlider.value = _progressSlider.maxValue;
        ResetAnimator();
    }

    private void ResetAnimator()
    {
        _animator.speed = 1.0f;
    }

    public void OnClick()
    {
        // The first click only speeds things up; any later click, or a click once
        // _hasFinishedAnimations is set, closes the screen.
        if (_screenClicked || _hasFinishedAnimations)
        {
            Hide();
        }
        else
        {
            _animator.speed = ANIMATION_SPEED;
            _screenClicked = true;
        }
    }

    private void Hide()
    {
        // ScreenClosed is raised before the slots are reset and the hide trigger fires.
        ScreenClosed.SafeInvoke();
        for (var i = 0; i < _armoryAbilityAttributesPlaceHolder.Length; i++)
        {
            // Only slots that are active in the hierarchy are reset, but every slot is
            // deactivated.
            if (_armoryAbilityAttributesPlaceHolder[i].gameObject.activeInHierarchy)
            {
                _armoryAbilityAttributesPlaceHolder[i].Reset();
            }

            _armoryAbilityAttributesPlaceHolder[i].gameObject.SetActive(false);
        }

        _animator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.HideUpgradedScreen);
    }

    private void Setup(UpgradeAbilityData upgradeAbilityData)
    {
        // Must run first, because it stores _numberOfAttributes, which ShowAttributes uses later.
        SetAttributes(upgradeAbilityData.AbilityType);
        SetAbilityImageRarityFrame(upgradeAbilityData.AbilityType);
        SetAbilityImage(upgradeAbilityData.AbilityType);
        SetAbilityName(upgradeAbilityData.AbilityType);
        // Shows the level after the upgrade, one above the level in the data.
        SetAbilityLevelText(upgradeAbilityData.AbilityLevel + 1);
        SetAbilityImageFrameBackground(upgradeAbilityData.AbilityType);
        // Uses the old maximum here; RunProgressBarUpdatedNumber later swaps in the new one.
        SetProgressBarText(upgradeAbilityData.UpgradeProgressCurrent, upgradeAbilityData.UpgradeProgressMax);
        _upgradeProgressCurrent = upgradeAbilityData.UpgradeProgressCurrent;
        _upgradeProgressBarAfterUpgrade = upgradeAbilityData.UpgradeProgressCurrent - upgradeAbilityData.UpgradeProgressMax;
        _upgradeProgressMax = upgradeAbilityData.UpgradeProgressMax;
        _abilityType = upgradeAbilityData.AbilityType;
    }

    private void SetAbilityImage(AbilityType abilityType)
    {
        // The sprite is assigned when the asynchronous lookup completes, which may be after Show
        // returns.
        ArmorySpriteManager.GetAbilityImage(abilityType).Done((abilityImageSprite =>
        {
            _abilityImage.sprite = abilityImageSprite;
        }));
    }

    private void SetAbilityImageRarityFrame(AbilityType abilityType)
    {
        var rarityImage = SpriteManager.instance.GetAbilityImageOutlineImage(abilityType);
        _abilityImageOutlineLeft.sprite = rarityImage;
        _abilityFrameRightImage.sprite = rarityImage;
    }

    private void SetAbilityImageFrameBackground(AbilityType abilityType)
    {
        _abilityFrameBackground.sprite = SpriteManager.instance.GetAbilityTypeBackgroundImage(abilityType);
    }

    private void SetProgressBarText(float upgradeProgressCurrent, float upgradeProgressMax)
    {
        _progressBarText.text = $"{upgradeProgressCurrent}/{upgradeProgressMax}";
    }

    private void SetAbilityLevelText(int level)
    {
        _abilityLevel.text = $"Level {level}";
    }

    private void SetAbilityName(AbilityType abilityType)
    {
        _abilityName.text = DisplayNameManager.instance.GetAbilityName(abilityType);
    }

    private void SetAttributes(AbilityType abilityType)
    {
        var attributesSetter = new ArmoryAbilityAttributesSetter();
        attributesSetter.Bind(abilityType, _armoryAbilityAttributesPlaceHolder);
        _numberOfAttributes = attributesSetter.NumberOfAttributes;
    }

    public void RunProgressBarUpdatedNumber()
    {
        var abilityItem = PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(_abilityType);
        // Replaces the stored maximum with the ability's new upgrade amount, so the int
        // SetProgressBarText shows the new denominator.
        _upgradeProgressMax = abilityItem.UpgradeData.Amount;
        // Example: leftover 5 with a new amount of 20 gives 0.25, which is below 1, so the bar
        // turns blue; a slider maxValue of 100 then targets 25.
        var progressBarSliderValue = (float)_upgradeProgressBarAfterUpgrade / (float)abilityItem.UpgradeData.Amount;
        if (progressBarSliderValue < 1)
        {
            _animator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ChangeProgressBarColorToBlue);
        }

        var updatedProgressBarSliderValue = (int)(progressBarSliderValue * _progressSlider.maxValue);
        var runningNumberSpeed = _screenClicked ? SPEED_UP_RUNNING_NUMBER_SPEED : RUNNING_NUMBER_SPEED;
        // The label counts from the old progress down to the leftover (15 to 5 shows "5/20" at the
        // end), while the slider runs from full down to the target in the same time.
        StartCoroutine(FastTween.Tween(start: _upgradeProgressCurrent, end: _upgradeProgressBarAfterUpgrade, tweenTime: runningNumberSpeed,
            onValueChanged: SetProgressBarText));
        StartCoroutine(FastTween.Tween(start: (int)_progressSlider.maxValue, end: updatedProgressBarSliderValue, tweenTime: runningNumberSpeed,
            onValueChanged: SetSliderValue));
    }

    /// <summary>
    /// Overload used by the tween; it reads _upgradeProgressMax rather than taking the maximum as a
    /// parameter.
    /// </summary>
    private void SetProgressBarText(int upgradeProgressCurrent)
    {
        _progressBarText.text = $"{upgradeProgressCurrent}/{_upgradeProgressMax}";
    }

    private void SetSliderValue(int value)
    {
        _progressSlider.value = value;
    }

    public void ShowAttributes()
    {
        StartCoroutine(ShowAttributesWithDelay());
    }

    private IEnumerator ShowAttributesWithDelay()
    {
        // The delay is fixed when the coroutine starts, so a click during the loop does not
        // shorten the remaining waits.
        var delayBetweenAttributes = _screenClicked ? SPEED_UP_DELAY_BETWEEN_ATTRIBUTES : DELAY_BETWEEN_ATTRIBUTES;
        for (var i = 0; i < _armoryAbilityAttributesPlaceHolder.Length; i++)
        {
            // Slots at index _numberOfAttributes and above are switched off, but the loop still
            // waits after each of them.
            _armoryAbilityAttributesPlaceHolder[i].gameObject.SetActive(i < _numberOfAttributes);
            // _screenClicked is checked on every pass, so slots shown after a click play at the
            // faster speed.
            if (_screenClicked && _armoryAbilityAttributesPlaceHolder[i].gameObject.activeInHierarchy)
                _armoryAbilityAttributesPlaceHolder[i].SetAnimatorSpeed(ANIMATION_SPEED);
            yield return new WaitForSeconds(delayBetweenAttributes);
        }
    }

    protected override void InternalInit()
    {
        _animator = GetComponent<Animator>();
    }

    protected override void InternalOnDestroy()
    {
    }
}
