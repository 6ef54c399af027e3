/*
 * Shows a notification badge with either a number or an icon, and SetIconVisability keeps the two
 * in opposite states.
 */
using TMPro;
using UnityEngine;

public class NotificationUI : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI _notificationNumber;

	[SerializeField]
	private GameObject _notificationIcon;

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void SetNumber(int value)
	{
		_notificationNumber.text = value.ToString();
		_notificationNumber.gameObject.SetActive(true);
		// Passing false here also activates the number, so the icon is hidden whenever a count is
		// set.
		SetIconVisability(false);
	}

	public void SetIconVisability(bool shouldShow)
	{
		_notificationIcon.gameObject.SetActive(shouldShow);
		_notificationNumber.gameObject.SetActive(!shouldShow);
	}
}
