using Assets.Scripts.Networking.Meta.Objects;

namespace Assets.Scripts.Lobby.Popups.Requests
{
    /// <summary>
    /// The data class used for basic text popups
    /// </summary>
    public class BasicTextPopupRequest : BasePopupRequest
    {
        /// <summary>
        /// Stores the name of the basic popup. Primarily used to identify the specific popup being used
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Name is fixed at construction and tells apart basic popups that share this request type.
        /// </summary>
        public BasicTextPopupRequest(string title, string text, PopupButtonType buttonType, string name) : base(title, text, buttonType)
        {
            Name = name;
        }
    }
}
