/*
 * Base for a pooled row of armory buttons keyed by identifier. CreateButton takes a button from
 * the pool or instantiates the prefab, then parents it, sets it up, records it by identifier and
 * listens to its Clicked event. ClearButtons returns every button to the pool under the armory
 * container. A click on any button deselects all of them, raises SelectedTypeChanged with the
 * identifier, then marks the clicked one selected.
 */
using Assets.Scripts.Units;
using MideRel.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Lobby.Armory
{
    public abstract class BaseArmoryButtonRow<TArmoryButtonType, TArmoryButtonIdentifier> : MonoBehaviour where TArmoryButtonType : BaseArmoryButton<TArmoryButtonIdentifier>
    {
        [SerializeField]
        private TArmoryButtonType _armoryUnitButtonPrefab;

        public event Action<TArmoryButtonIdentifier> SelectedTypeChanged;

        /// <summary>
        /// Inactive buttons kept for reuse by CreateButton.
        /// </summary>
        private readonly Queue<TArmoryButtonType> _buttonQueue = new Queue<TArmoryButtonType>();
        protected readonly Dictionary<TArmoryButtonIdentifier,TArmoryButtonType> _unitButtons = new Dictionary<TArmoryButtonIdentifier, TArmoryButtonType>();

        protected TArmoryButtonType CreateButton(TArmoryButtonIdentifier identifier)
        {
            TArmoryButtonType armoryButton;

            if (_buttonQueue.Count > 0)
            {
                armoryButton = _buttonQueue.Dequeue();
            }
            else
            {
                armoryButton = Instantiate(_armoryUnitButtonPrefab);
            }

            armoryButton.transform.SetParent(transform, false);
            armoryButton.gameObject.SetActive(true);
            armoryButton.Setup(identifier);

            // Dictionary.Add throws on a duplicate identifier, so ClearButtons must run before a
            // list is rebuilt with the same identifiers.
            _unitButtons.Add(identifier, armoryButton);
            armoryButton.Clicked += ButtonOnClicked;

            return armoryButton;
        }

        protected void ClearButtons()
		{
			foreach (var unitButton in _unitButtons.Values)
            {
                // Cleanup clears the button's Clicked event, which also removes this row's handler
                // before the button goes back to the pool.
                unitButton.Cleanup();
                unitButton.transform.SetParent(ArmoryUiManager.instance.ArmoryContainer.transform, false);
                unitButton.gameObject.SetActive(false);
                _buttonQueue.Enqueue(unitButton);
			}

			_unitButtons.Clear();
		}

        /// <summary>
        /// Listeners see the new identifier before the clicked button is drawn as selected.
        /// </summary>
        private void ButtonOnClicked(TArmoryButtonIdentifier unitType)
		{
			foreach (var button in _unitButtons.Values)
			{
				button.SetClicked(false);
			}

		    SelectedTypeChanged.SafeInvoke(unitType, true);

            var selectedButton = _unitButtons[unitType];

            selectedButton.SetClicked(true);
        }

        public BaseArmoryButton<TArmoryButtonIdentifier> GetBaseArmoryButton(TArmoryButtonIdentifier armoryButtonIdentifier)
        {
            if (_unitButtons.IsNullOrEmpty())
            {
                Debug.LogError("Unit buttons are null");
                return null;
            }

            TArmoryButtonType armorUnitButton;
            if (_unitButtons.TryGetValue(armoryButtonIdentifier, out armorUnitButton))
            {
                return armorUnitButton;
            }

            Debug.LogErrorFormat("Did not find army unit button for ArmoryButtonIdentifer: {0}", armoryButtonIdentifier);
            return null;
        }

        private void OnDestroy()
        {
			SelectedTypeChanged = null;
        }
	}
}
