using Assets.Scripts.Networking.Meta.Objects;
using System;

namespace Assets.Scripts.Lobby.Popups.Requests
{
    /// <summary>
    /// The base data class for generic popups.
    /// </summary>
    public abstract class BasePopupRequest
    {
        /// <summary>
        /// Gets the Text to display in the popups.
        /// </summary>
        public string Text { get; protected set; }

        /// <summary>
        /// Gets the Title to display in the popups.
        /// </summary>
        public string Title { get; protected set; }

        /// <summary>
        /// Gets the Button type to display with the popup.
        /// </summary>
        public readonly PopupButtonType ButtonType;

        /// <summary>
        /// Determines whether this is clickable.
        /// </summary>
        public bool BodyClickCloses = false;

        /// <summary>
        /// Determines the time to wait until auto close.
        /// </summary>
        public float AutoCloseAfterTime = 0.0f;

        /// <summary>
        /// Determines whether this is clickable from the background.
        /// </summary>
        public bool BackgroundClickCloses = false;

        /// <summary>
        /// Determines how the popup appears for the user. If set to false, the popup will have no close button.
        /// </summary>
        public bool HasCloseButton = true;

        /// <summary>
        /// The callback to be called when the confirm button is clicked
        /// </summary>
		public Action<BasePopupRequest> ConfirmClickedCallback;

        /// <summary>
        /// The callback to be called when YES or NO are chosen from a yesno popup
        /// </summary>
        public Action<BasePopupRequest, bool> YesNoClickedCallback;

        /// <summary>
        /// Initializes a new instance of the <see cref="BasePopupRequest"/> class.
        /// </summary>
        /// <param name='title'>
        /// The title to be displayed in the popup.
        /// </param>
        /// <param name='text'>
        /// The text to be displayed in the popup.
        /// </param>
        /// <param name='buttonType'>
        /// The type of buttons the popup shows.
        /// </param>
        protected BasePopupRequest(string title, string text, PopupButtonType buttonType)
        {
            // Text and Title have protected setters, so subclasses can change them after
            // construction; ButtonType is readonly and fixed here.
            Text = text;
            Title = title;
            // The other options keep their field defaults unless the caller sets them afterwards:
            // no body or background click close, no auto-close, and a close button shown. A
            // positive AutoCloseAfterTime also makes the manager ignore non-forced closes until
            // the timer fires.
            ButtonType = buttonType;
        }
    }
}
