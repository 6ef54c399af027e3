/*
 * Background-blocker options inherited by tutorial pop-up requests and read by TutorialPopups.
 */
namespace Assets.Scripts.Tutorial.Popups
{
    public abstract class TutorialPopupBaseRequest
    {
        public bool ShowBackgroundBlocker { get; set; }

        public bool IsBackgroundBlockerClickable { get; set; }
    }
}
