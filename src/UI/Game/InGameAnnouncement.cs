namespace UI.Game
{
	using System.Collections;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// A message flashed over the game for a few seconds (GameUIManager; the tutorial steps call on the player to act).
	/// A message waits its turn while another one shows, unless it overrides it.
	/// </summary>
	public class InGameAnnouncement : MonoBehaviour
	{
		[SerializeField, Tooltip("The object shown while a message plays")]
		private GameObject _container;

		[SerializeField, Tooltip("The text of the message")]
		private Text _messageText;

		[SerializeField, Range(0.5f, 10f), Tooltip("How long a message shows, in seconds")]
		private float _displayDuration = 3f;

		private Coroutine _playCoroutine;

		/// <returns>False when another message is showing and this one does not override it.</returns>
		public bool TryPlayMessage(string message, bool shouldOverride = false)
		{
			if (_playCoroutine != null)
			{
				if (!shouldOverride)
				{
					return false;
				}

				StopCoroutine(_playCoroutine);
			}

			_playCoroutine = StartCoroutine(PlayMessage(message));
			return true;
		}

		private IEnumerator PlayMessage(string message)
		{
			if (_messageText != null)
			{
				_messageText.text = message;
			}

			SetContainerActive(true);
			yield return new WaitForSeconds(_displayDuration);
			SetContainerActive(false);
			_playCoroutine = null;
		}

		private void SetContainerActive(bool isActive)
		{
			if (_container != null)
			{
				_container.SetActive(isActive);
			}
		}
	}
}
