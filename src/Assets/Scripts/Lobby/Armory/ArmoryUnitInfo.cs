/*
 * Fills the armory's info panel for the selected unit with a title naming the monster or army
 * list, the unit's display name, the name of its special ability and that ability's icon. The icon
 * is looked up from the ability name text, so SetTexts has to run before SetButtonImage. On
 * notched iPhones, the panel is shifted right by the notch width from its first recorded position.
 */
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ArmoryUnitInfo : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _title;

    [SerializeField]
    private TextMeshProUGUI _unitName;

    [SerializeField]
    private TextMeshProUGUI _specialAbilityName;

    [SerializeField]
    private Image _specialAbilityImage;

    /// <summary>
    /// Original x of the panel, stored once so repeated selections do not add the notch offset
    /// again.
    /// </summary>
    private float? _startPositionX;

    public void SetSelectedUnitInfo(UnitType unitType)
    {
        SetTexts(unitType);
        SetButtonImage();

        HandleIPhoneX();
    }

    private void HandleIPhoneX()
    {
        if (!DeviceUtil.IsPhoneX)
        {
            return;
        }

        if (_startPositionX == null)
        {
            _startPositionX = transform.position.x;
        }

        transform.SetPositionX(_startPositionX.Value + DeviceUtil.IphoneXNotchWidth);
    }

    /// <summary>
    /// The sprite path is the AbilityButtons folder plus the ability name. When Resources.Load
    /// finds nothing, the image is hidden rather than left showing the previous unit's icon.
    /// </summary>
    private void SetButtonImage()
    {
        try
        {
            var resourceName = "UI/Textures/AbilityButtons/" + _specialAbilityName.text;
            var sprite = Resources.Load<Sprite>(resourceName);
            if (!sprite)
            {
                _specialAbilityImage.enabled = false;
                return;
            }

            _specialAbilityImage.sprite = sprite;
            _specialAbilityImage.enabled = true;
        }
        catch
        {
            // ignored
        }
    }

    private void SetTexts(UnitType unitType)
    {
        _title.text = ArmoryUiManager.instance.IsMonsterSelection ? "Monsters" : "Army";
        _unitName.text = MonoSingleton<DisplayNameManager>.instance.GetUnitName(unitType);
        _specialAbilityName.text = GetSpecialAbilityName(unitType);
    }

    /// <summary>
    /// Helicopter, Artillery and any unlisted type get an empty name; units sharing an ability name
    /// also share the same icon.
    /// </summary>
    private string GetSpecialAbilityName(UnitType unitType)
    {
        var specialAbilityName = string.Empty;
        switch (unitType)
        {
            case UnitType.Mechazoid:
                specialAbilityName = "Blasters";
                break;
            case UnitType.Bruiser:
                specialAbilityName = "Swipe";
                break;
            case UnitType.Soldier:
                specialAbilityName = "Blink";
                break;
            case UnitType.JetFighter:
                specialAbilityName = "Boost";
                break;
            case UnitType.Helicopter:
                specialAbilityName = string.Empty;
                break;
            case UnitType.Artillery:
                specialAbilityName = string.Empty;
                break;
            case UnitType.Engineer:
                specialAbilityName = "Blink";
                break;
            case UnitType.Mech:
                specialAbilityName = "Boost";
                break;
            case UnitType.Crawler:
                specialAbilityName = "Bite";
                break;
            case UnitType.Medic:
                specialAbilityName = "Blink";
                break;
        }
        
        return specialAbilityName;
    }
}
