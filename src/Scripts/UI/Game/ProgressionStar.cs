using UnityEngine;

/// <summary>
/// This represents a progression star object
/// </summary>
public class ProgressionStar : MonoBehaviour 
{
	private Animator _animator;

	[SerializeField]
	private GameObject _offGameObject;

	[SerializeField]
	private GameObject _onGameObject;

	/// <summary>
	/// Caches components
	/// </summary>
	private void Awake()
	{
		_animator = GetComponent<Animator>();
	}

	/// <summary>
	/// Activates star
	/// </summary>
	public void Activate()
	{
		_onGameObject.SetActive(true);
		// Needs Awake to have cached the Animator. The lit object is shown before the "Play"
		// trigger fires.
		_animator.SetTrigger("Play");
	}

	/// <summary>
	/// Resets star
	/// </summary>
	public void Reset()
	{
		// Only hides the lit object. Setup calls this on every star to clear the previous round.
		_onGameObject.SetActive(false);
	}
}
