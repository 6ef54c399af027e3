namespace Assets.Scripts.Tutorial.Popups
{
    /// <summary>
    /// This class holds the text of the required narrator pop-up
    /// </summary>
    public class NarratorPopupRequest : TutorialPopupBaseRequest
    {
        /// <summary>
        /// Shown as-is, or revealed character by character when the controller runs text.
        /// </summary>
        public string PopupText { get; set; }
    }
}
