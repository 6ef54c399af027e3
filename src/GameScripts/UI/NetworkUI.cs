/*
 * Exposes the player name input field and raises ConnectionSelected with the chosen Host, Local or
 * Remote type when SelectConnection is called.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Managers;

namespace Assets.Scripts.UI
{
	public class NetworkUI : MonoBehaviour
	{
		public NetworkUI()
		{
		}
		public enum ConnectionType
		{
			Host,
			Local,
			Remote
		}

		public event System.Action<ConnectionType> ConnectionSelected;

		[SerializeField]
		private InputField _nameField;
		public InputField NameField
		{
			get
			{
				return _nameField;
			}
		}

		public void SelectConnection(ConnectionType type)
		{
			ConnectionSelected.SafeInvoke(type, true);
		}
	}
}
