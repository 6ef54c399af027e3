/*
 * Test component that drives the trajectory animator on the same object through two public
 * methods. One instantiates a set number of prefab copies, animates them from one rect transform's
 * position to another's, and destroys them on arrival. The other moves a single existing element
 * along the same path and keeps it afterwards.
 */
using Cobra.Script.UI.Animation;
using UnityEngine;

[RequireComponent(typeof(UiElementTrajectoryAnimator))]
public class TrajectoryAnimationTester : MonoBehaviour
{
	[SerializeField]
	[Range(1f, 1000f)]
	private int _elementsAmount;

	[SerializeField]
	private RectTransform _fromTransform;

	[SerializeField]
	private RectTransform _toTransform;

	[SerializeField]
	private GameObject _prefabToAnimate;

	[SerializeField]
	private RectTransform _elementToAnimate;

	private UiElementTrajectoryAnimator _animator;

	private void Awake()
	{
		// RequireComponent ensures an animator is on this object, so this lookup is expected to
		// find it.
		_animator = GetComponent<UiElementTrajectoryAnimator>();
	}

	public void PlayPrefabAnimation()
	{
		PrefabTrajectoryAnimationRequest request = new PrefabTrajectoryAnimationRequest
		{
			DelayBetweenInstantiation = 0.1f,
			DestroyWhenTargetReached = true,
			FromPosition = _fromTransform.position,
			ToPosition = _toTransform.position,
			ParticlesAmount = _elementsAmount
		};
		_animator.AnimateWithInstantiatePrefab(request);
	}

	public void PlayElementAnimation()
	{
		ExistsElementTrajectoryAnimationRequest request = new ExistsElementTrajectoryAnimationRequest
		{
			ElementToAnimate = _elementToAnimate,
			DestroyWhenTargetReached = false,
			FromPosition = _fromTransform.position,
			ToPosition = _toTransform.position
		};
		_animator.AnimateElement(request);
	}
}
