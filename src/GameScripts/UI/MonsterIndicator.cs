/*
 * Shows an arrow and an icon at the screen edge that point toward a monster. BindToMonster stores
 * the monster, enables the component and picks a sprite by unit type. Each frame the component
 * disables itself once the monster is gone and waits while there is no local unit. It hides the
 * marker while the monster is burrowed, and otherwise shows it only when CameraManager says the
 * monster is out of range. When the monster's screen point lies outside the inset rectangle, the
 * marker is clamped to the edge and the arrow turns along the line from the local unit toward it.
 */
using Assets.Scripts.Player.Controller;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Units;
using Assets.Scripts.Managers;

public class MonsterIndicator : MonoBehaviour
{
	[Tooltip("The transform of the arrow pointing towards the monster")]
	[SerializeField]
	private Transform _arrowTransform;

	[Tooltip("The gameobject of the monster icon, used for visibility")]
	[SerializeField]
	private GameObject _iconGO;

	[Tooltip("The gameobject of the monster icon, used for visibility")]
	[SerializeField]
	private Sprite _bruiserImage;

	[Tooltip("The gameobject of the monster icon, used for visibility")]
	[SerializeField]
	private Sprite _crawlerImage;

	[Tooltip("The gameobject of the monster icon, used for visibility")]
	[SerializeField]
	private Sprite _mechazillaImage;

	[Tooltip("The gameobject of the monster icon, used for visibility")]
	[SerializeField]
	private Image _iconImage;

	private Transform _monsterTransform;
	private BaseMonster _monster;

	[Tooltip("Desired offset of the indicator from the edge of the screen")]
	[SerializeField]
	private float _offset = 15;

	public Transform MonsterTransform => _monsterTransform;

	public void BindToMonster(BaseMonster monster)
	{
		_monster = monster;
		_monsterTransform = monster.transform;
		// This restarts Update after an earlier Update turned the component off because its
		// monster was gone.
		enabled = true;
		// DummyMonster shares the Bruiser sprite, and every type other than Bruiser, DummyMonster
		// or Crawler falls through to the mechazilla sprite.
		if (monster.Type == UnitType.Bruiser || monster.Type == UnitType.DummyMonster)
		{
			_iconImage.sprite = _bruiserImage;
		}
		else if (monster.Type == UnitType.Crawler)
		{
			_iconImage.sprite = _crawlerImage;
		}
		else
		{
			Debug.LogWarning("TODO");
			_iconImage.sprite = _mechazillaImage;
		}
	}

	private void Update()
	{
		// Unity's null check also catches a destroyed monster, and the component then stays off
		// until BindToMonster runs again.
		if (_monsterTransform == null || _monster == null)
		{
			enabled = false;
			return;
		}

		if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null)
		{
			return;
		}

		Vector3 targetScreenPosition = CameraManager.instance.GameCamera.WorldToScreenPoint(_monsterTransform.position);

		if (_monster.IsBurrowed)
		{
			SetVisible(false);
			return;
		}

		// With _offset at 15 on a 1920 by 1080 screen, the point counts as on screen when x is
		// between 15 and 1905 and y is between 15 and 1065.
		bool isOnScreen = targetScreenPosition.x >= _offset && targetScreenPosition.x <= Screen.width - _offset && targetScreenPosition.y >= _offset && targetScreenPosition.y <= Screen.height - _offset;

		bool isMonsterInRange = CameraManager.instance.IsMonsterInRange(_monster);

		// Visibility depends only on range, so a monster that is on screen but out of range keeps
		// the marker shown at its last edge position.
		SetVisible(!isMonsterInRange);

		if (isOnScreen)
		{
			return;
		}

		// Clamping pins the marker to the nearest point of the inset rectangle, for example (2100,
		// 500) becomes (1905, 500).
		targetScreenPosition.x = Mathf.Clamp(targetScreenPosition.x, _offset, Screen.width - _offset);
		targetScreenPosition.y = Mathf.Clamp(targetScreenPosition.y, _offset, Screen.height - _offset);

		transform.position = targetScreenPosition;
		if (PlayerControllerClient.Me && PlayerControllerClient.Me.Unit)
		{
			// Both points are in screen space, so the arrow's up axis points from the local unit's
			// visual toward the clamped marker.
			Vector3 dist = targetScreenPosition - CameraManager.instance.GameCamera.WorldToScreenPoint(PlayerControllerClient.Me.Unit.VisualController.VisualTransform.position);
			_arrowTransform.up = dist.normalized;
		}
	}

	private void SetVisible(bool show)
	{
		// Only _iconGO's state is compared, because the arrow is always switched together with the
		// icon.
		if (show == _iconGO.activeSelf)
		{
			return;
		}

		_arrowTransform.gameObject.SetActive(show);
		_iconGO.SetActive(show);
	}
}
