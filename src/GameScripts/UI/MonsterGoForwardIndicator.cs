/*
 * Flashes an image to prompt the local player's unit to keep moving in a set direction. It becomes
 * active when a local unit spawns that is not an army type. Each frame it compares the bound
 * monster's x with its x on the previous frame. Movement against _travelDirection, or staying
 * still longer than _idleShowTime, starts a flash coroutine. That coroutine blocks any new flash
 * until its flashes and its cooldown have both finished.
 */
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class MonsterGoForwardIndicator : MonoBehaviour
{
	public enum TravelDirectionType
	{
		Left,
		Right
	}

	[SerializeField]
	private TravelDirectionType _travelDirection;

	[SerializeField]
	private TweenEases.EaseType _easeType;

	[SerializeField]
	private int _flashAmount = 5;

	[SerializeField]
	private float _flashingTime = 0.37f;

	[Range(0, 10)][SerializeField]
	private float _cooldownTime = 5;

	[Range(1, 10)][SerializeField]
	private float _idleShowTime = 3;

	private float _maxTravel;
	private Image _image;
	private Transform _monsterTransform;
	private bool _isTweening;
	private bool _isActive;

	private float _previousMonsterPosition;
	private float _timeInSamePosition;

	public Transform MonsterTransform => _monsterTransform;

	private void Awake()
	{
		_image = GetComponent<Image>();
		_image.enabled = false;
		// The subscription is made in Awake rather than OnEnable, so it survives when Activate
		// deactivates the object and can turn the object back on at a later spawn.
		PlayerControllerClient.LocalUnitSpawned += Activate;
	}

	private void OnDestroy()
	{
		PlayerControllerClient.LocalUnitSpawned -= Activate;
	}

	private void Activate()
	{
		if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null || PlayerControllerClient.Me.Unit.Type.IsArmyUnitType())
		{
			_isActive = false;
			_isTweening = false;
			_image.enabled = false;
			gameObject.SetActive(false);
		}
		else
		{
			_isActive = true;
			gameObject.SetActive(true);
		}
	}

	public void BindToMonster(BaseMonster monster)
	{
		_monsterTransform = monster.transform;
		// Starting from the monster's current x means the first frame does not count as movement.
		_maxTravel = _monsterTransform.position.x;
	}

	private void Update()
	{
		TryActivateTween();
	}

	private void TryActivateTween()
	{
		if(!_isActive || _monsterTransform == null)
		{
			return;
		}

		bool activateTween = false;
		float currentPosition = _monsterTransform.position.x;

		switch (_travelDirection)
		{
			case TravelDirectionType.Left:
				// For Left, an x larger than on the last frame counts as moving the wrong way, for
				// example 10.2 after 10.0; Right uses the reverse check.
				if (currentPosition > _maxTravel)
				{
					activateTween = true;
				}
				break;
			case TravelDirectionType.Right:
				if (currentPosition < _maxTravel)
				{
					activateTween = true;
				}
				break;
		}

		// When x has not changed, the idle time grows each frame. With _idleShowTime at 3, every
		// frame after 3 seconds of standing still asks for a flash, and _isTweening holds off
		// repeats.
		if (Mathf.Approximately(_previousMonsterPosition, currentPosition))
		{
			_timeInSamePosition += Time.deltaTime;
			if (_timeInSamePosition > _idleShowTime)
			{
				activateTween = true;
			}
		}
		else
		{
			_timeInSamePosition = 0;
		}

		// This is overwritten every frame, so it holds the previous frame's x rather than a
		// running maximum.
		_maxTravel = currentPosition;
		_previousMonsterPosition = currentPosition;

		// _isTweening stays true through the cooldown, so triggers that arrive meanwhile are
		// dropped rather than queued.
		if (_isTweening || !activateTween)
		{
			return;
		}

		StartCoroutine(ActivateFlashTween());
	}

	private IEnumerator ActivateFlashTween()
	{
		_isTweening = true;
		_image.enabled = true;

		// With the defaults, there are 5 cycles, each tweening alpha from 0 to 1 and back over
		// 0.37 seconds per direction.
		for (int flashIndex = 0; flashIndex < _flashAmount; flashIndex++)
		{
			yield return FastTween.Tween(0, 1, _flashingTime, Fade, _easeType);
			yield return FastTween.Tween(1, 0, _flashingTime, Fade, _easeType);
		}

		_image.enabled = false;
		yield return new WaitForSeconds(_cooldownTime);
		_isTweening = false;
	}

	private void Fade(float alpha)
	{
		// The colour is always white, so any tint on the Image is replaced by white with the
		// tweened alpha.
		_image.color = new Color(1f, 1f, 1f, alpha);
	}
}
