/*
 * Popup request that holds army chest data, fixed once constructed, and a HasEnoughGems flag that
 * callers can set or change after creating the request.
 */
using Assets.Scripts.Networking.Meta.Objects;

namespace Assets.Scripts.Lobby.Popups.Requests
{
	public class OpenArmyChestWithGemsPopupRequest : BasePopupRequest
	{
		public OpenArmyChestWithGemsPopupRequest(string title, string text, PopupButtonType buttonType, ArmyChestData chestData) : base(title, text, buttonType)
		{
			ChestData = chestData;
		}

		public ArmyChestData ChestData { get; private set; }
		public bool HasEnoughGems { get; set; }
	}
}
