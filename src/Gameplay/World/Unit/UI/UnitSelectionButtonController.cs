/*
 * Shows one selectable unit in a selection list. SetUnitButton fills in the name, portrait and
 * type and stores a callback. The selected and suggested flags drive the frame color and two
 * indicator objects. A click passes this button and its unit type back through the callback.
 */
using System;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class UnitSelectionButtonController : MonoBehaviour
{
    [SerializeField] 
    [Tooltip("The Text field for the unit type")]
    private Text _unitNameText;

    [Tooltip("The Image component for the unit portrait")] [SerializeField]
    private Image _unitPortrait;

    [Tooltip("The Image component of the button frame")] [SerializeField]
    private Image _frameImage;

    [Tooltip("The base color of the button frame")] [SerializeField]
    private Color _baseColor;

    [SerializeField] 
    [Tooltip("The 'selected' color of the button frame")]
    private Color _selectedColor;

    [Tooltip("The 'suggested' color of the button frame")] [SerializeField]
    private Color _suggestedColor;

    [SerializeField] 
    [Tooltip("The 'suggested' indication on the button")]
    private GameObject _suggestedIndication;

    [SerializeField] 
    [Tooltip("The 'selected' indication on the button")]
    private GameObject _selectedIndication;

    private bool _isSuggested;
    private bool _isSelected;
    private UnitType _unitType;
    private Action<UnitSelectionButtonController, UnitType> _selectUnitTypeAction;

    public bool IsSelected
    {
        get
        {
            return _isSelected;
        }
        set
        {
            _isSelected = value;
            // Setting selection always refreshes the visuals, even when the value is unchanged.
            SetVisuals();
        }
    }

    public void SetUnitButton(string unitName, 
        UnitType unitType, 
        Sprite unitPortraitSprite,
        Action<UnitSelectionButtonController, UnitType> selectUnitTypeAction)
    {
        _unitNameText.text = unitName;
        _unitPortrait.sprite = unitPortraitSprite;
        _unitType = unitType;
        // Selection is not reset here, so a reused button keeps its previous IsSelected state.
        _isSuggested = false;
        SetVisuals();

        _selectUnitTypeAction = selectUnitTypeAction;
    }

    private void SetVisuals()
    {
        _suggestedIndication.SetActive(_isSuggested);
        _selectedIndication.SetActive(IsSelected);

        // The selected color wins over the suggested one: when both flags are true, the frame uses
        // _selectedColor while both indicator objects are active.
        if (_isSelected)
        {
            _frameImage.color = _selectedColor;
        }
        else
        {
            _frameImage.color = _isSuggested ? _suggestedColor : _baseColor;
        }
    }

    public void OnClick()
    {
        // Throws NullReferenceException if called before SetUnitButton has stored the callback.
        _selectUnitTypeAction(this, _unitType);
    }
}
