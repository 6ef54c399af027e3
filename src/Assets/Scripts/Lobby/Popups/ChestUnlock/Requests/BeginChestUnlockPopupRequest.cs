using Assets.Scripts.Networking.Meta.Objects;

namespace Assets.Scripts.Lobby.Popups.Requests
{
    /// <summary>
    /// The data class used for the BeginChestUnlock popup
    /// </summary>
    public class BeginChestUnlockPopupRequest : BasePopupRequest
    {
        /// <summary>
        /// Body text is always empty; beyond the title and buttons, the chest data is the only
        /// content this request carries.
        /// </summary>
        public BeginChestUnlockPopupRequest(string title, PopupButtonType buttonType, ArmyChestData chestData) : base(title, string.Empty, buttonType)
        {
            ChestData = chestData;
        }

        public ArmyChestData ChestData { get; private set; }
    }
}
