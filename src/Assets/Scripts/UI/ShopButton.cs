/*
 * Button decoration that deactivates itself in Awake and, whenever it is enabled, pulses its
 * uniform scale in an endless coroutine. Disabling it stops the pulse.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Utils;
using UnityEngine;

public class ShopButton : MonoBehaviour
{

	[SerializeField]
	private float _scaleAmount = .1f;
	[SerializeField]
	private float _scaleTime = 1;

	void Awake()
	{
		gameObject.SetActive(false);
	}

	public void OnEnable()
	{
		StartCoroutine(Scale());
	}

	public void OnDisable()
	{
		StopAllCoroutines();
	}

	IEnumerator Scale()
	{
		while (true)
		{
			// With _scaleAmount 0.1, each cycle shrinks from 1 to 0.9 and grows back, each leg
			// taking _scaleTime.
			yield return FastTween.Tween(1, 1 - _scaleAmount, _scaleTime, f => { transform.localScale = Vector3.one * f; });
			yield return FastTween.Tween(1 - _scaleAmount, 1, _scaleTime, f => { transform.localScale = Vector3.one * f; });
		}
	}
}
