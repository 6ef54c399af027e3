/*
 * Runs the single on-screen button that enters or leaves a mountable unit. Show records which
 * action the button performs and picks its sprite: the enter sprite for Enter and the exit sprite
 * for any other type. Clicked sends the recorded action through the local player's network
 * mountable-unit controls. Entering needs a humanoid local unit that currently detects a free
 * mountable unit.
 */
using Assets.Scripts.Player.Controller;
using UnityEngine;
using UnityEngine.UI;

public class MountableUnitButton : MonoSingleton<MountableUnitButton>
{
	[SerializeField]
	private GameObject _buttonGameobject;
	[SerializeField]
	private Image _buttonImage;

	[SerializeField]
	private Sprite _enterSprite;
	[SerializeField]
	private Sprite _exitSprite;

	private MountableUnitButtonType _buttonType;

	protected override void InternalInit()
	{
	}

	protected override void InternalOnDestroy()
	{
	}

	public void Clicked()
	{
		switch (_buttonType)
		{
			case MountableUnitButtonType.Enter:
				TryEnter();
				break;
			case MountableUnitButtonType.Leave:
				TryLeave();
				break;
			case MountableUnitButtonType.Eject:
				break;
			default:
				// Any button type outside the three listed cases throws.
				throw new System.ArgumentOutOfRangeException();
		}
	}

	public void Show(MountableUnitType mountableUnitType, MountableUnitButtonType buttonType)
	{
		_buttonGameobject.SetActive(true);

		_buttonType = buttonType;

		if (buttonType == MountableUnitButtonType.Enter)
		{
			_buttonImage.sprite = _enterSprite;
		}
		else
		{
			_buttonImage.sprite = _exitSprite;
		}
	}

	public void Hide()
	{
		_buttonGameobject.SetActive(false);
	}

	private void TryEnter()
	{
		// The cast gives null when the local unit is not humanoid, and the enter request is then
		// skipped.
		BaseHumanoidUnit baseHumanoidUnit = PlayerControllerClient.Me.Unit as BaseHumanoidUnit;

		if(baseHumanoidUnit == null)
		{
			return;
		}

		var freeMountableUnit = baseHumanoidUnit.FreeMountableUnitDetector.CurrentMountableUnit;

		if(freeMountableUnit == null)
		{
			return;
		}

		// The mountable unit is sent by its network id value.
		PlayerControllerClient.Me.NetworkMountableUnitControls.TryEnterMountableUnit(freeMountableUnit.netId.Value);
	}

	private void TryLeave()
	{
		// The local unit's own type is sent with the leave request.
		PlayerControllerClient.Me.NetworkMountableUnitControls.TryLeaveMountableUnit(PlayerControllerClient.Me.Unit.Type);
	}
}
