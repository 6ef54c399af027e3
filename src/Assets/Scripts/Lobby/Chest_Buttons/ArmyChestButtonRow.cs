/*
 * Creates a fixed row of army chest slots and keeps a notification summary of them up to date.
 * InternalInit instantiates _chestAmount buttons and subscribes to each one's state event. Init
 * must come after that: it clears every slot, then fills slots from server data by index. Buttons
 * ask the row for the chest currently counting down or for a pending request. After a state
 * change, the row recounts all slots and registers an ArmyChestNotificationEvent.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Notifications.Events;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class ArmyChestButtonRow : MonoSingleton<ArmyChestButtonRow>
{
	[SerializeField] private ArmyChestButton _armyChestButtonPrefab;

	[Tooltip("How many army chests the player can have max")]
	[SerializeField][Range(1, 6) ] 
	private int _chestAmount = 4;

	/// <summary>
	/// Filled to _chestAmount entries by InternalInit; a button's position in this list is its slot
	/// index.
	/// </summary>
	private readonly List<ArmyChestButton> _buttons = new List<ArmyChestButton>();

	/// <summary>
	/// Has no bounds check of its own; an index outside the slots makes the list throw.
	/// </summary>
	public ArmyChestButton this[int index] => _buttons[index];
	public List<ArmyChestButton> Buttons => _buttons;

	public List<ArmyChestButton> GetArmyChestButtonsWithChestType(ChestType chestType)
	{
		// Slots with null data are skipped before the type is compared.
		return _buttons
			.Where(x => x.ChestData != null && x.ChestData.ChestType == chestType)
			.ToList();
	}

	protected override void InternalInit()
	{
		for (int i = 0; i < _chestAmount; i++)
		{
			ArmyChestButton button = Instantiate(_armyChestButtonPrefab);
			// Passing false keeps the prefab's local layout instead of preserving its world
			// position.
			button.transform.SetParent(transform, false);
			_buttons.Add(button);
			button.ButtonStateUpdated += OnButtonStateUpdated;
		}
	}

	public ArmyChestButton GetButtonCurrentlyUnlocking()
	{
		// Returns null when no chest is counting down.
		return _buttons.FirstOrDefault(button => button.IsBeingUnlocked);
	}

	public bool IsAnyButtonAwaitingResponse()
	{
		// The found button converts to bool, so the result is true when some button has a request
		// pending and false when none does.
		return _buttons.FirstOrDefault(button => button.IsAwaitingResponse);
	}

	protected override void InternalOnDestroy()
	{
	}

	public void Init(ArmyChestData[] chestData)
	{
		// Clears every slot first, so slots missing from the new data show as empty.
		for (int i = 0; i < _chestAmount; i++)
		{
			_buttons[i].Setup(i, null);
		}

		if (chestData == null)
		{
			return;
		}

		foreach (ArmyChestData chestDataElement in chestData)
		{
			// Indices beyond the slot count are logged and skipped rather than stored.
			if (chestDataElement.Index >= _chestAmount)
			{
				Debug.LogError("Received army chest index greater than the amount of chest slots!");
			}
			else
			{
				_buttons[chestDataElement.Index].Setup(chestDataElement.Index, chestDataElement);
			}
		}
	}

	private void OnButtonStateUpdated(ArmyChestButton armyChestButton)
	{
		ChestType _unlockingChestType = ChestType.None;
		float _unlockEndTime = 0;
		int _availableChestCount = 0;
		int _unlockedChestCount = 0;

		foreach (ArmyChestButton button in _buttons)
		{
			// Empty slots are left out of every count.
			if (button.ChestData == null || button.ChestData.ChestType == ChestType.None)
			{
				continue;
			}

			// Each slot falls into one of three buckets: counting down, claimable, or the rest. If
			// several were counting down, the last one's type and end time would be reported.
			if (button.IsBeingUnlocked)
			{
				_unlockingChestType = button.ChestData.ChestType;
				_unlockEndTime = button.ChestData.OpenEndTime;
			}
			else if (button.IsAvailableForClaim)
			{
				_unlockedChestCount++;
			}
			else
			{
				_availableChestCount++;
			}
		}

		NotificationManager.RegisterNotificationEvent(new ArmyChestNotificationEvent(_unlockingChestType, _unlockEndTime, _availableChestCount, _unlockedChestCount));
	}
}
