/*
 * Passes the popup's title, text and button type to the base request, and adds a level and a chest
 * type that are fixed once constructed.
 */
using Assets.Scripts.Networking.Meta.Types;

namespace Assets.Scripts.Lobby.Popups.Requests
{
	public class LevelupPopupRequest : BasePopupRequest
	{
		public LevelupPopupRequest(string title, string text, PopupButtonType buttonType, int level, ChestType chestType) : base(title, text, buttonType)
		{
			Level = level;
			ChestType = chestType;
		}

		public int Level { get; private set; }
		public ChestType ChestType { get; private set; }
	}
}
