/*
 * Drives one leaderboard tab. A click raises Clicked with the tab's serialized LeaderboardType so
 * a listener can switch tables, and SetActiv swaps between the active and disabled visuals.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Cobra.Scripts.UI.Leaderboards
{
    /// <summary>
    /// Handles events from tab and displays desireable characteristic
    /// </summary>
    public class LeaderboardsTableTab : MonoBehaviour
    {
        [Tooltip("Active tab image reference")]
        [SerializeField]
        private Image _activeTabImage;
        [Tooltip("Disabled tab image reference")]
        [SerializeField]
        private Image _disableTabImage;
        [Tooltip("Tab's title text")]
        [SerializeField]
        private Text _tabTitleText;
        [SerializeField]
        private Outline _activeTabOutline;
        [SerializeField]
        private LeaderboardType _type;

        public event System.Action<LeaderboardType> Clicked;
        public LeaderboardType Type { get { return _type; } }

        /// <summary>
        /// Public so a UI click event can call it; it raises Clicked through the SafeInvoke
        /// extension with this tab's type.
        /// </summary>
        public void TabClick()
        {
            Clicked.SafeInvoke(_type, true);
        }

        /// <summary>
        /// The two images get opposite states so exactly one is visible, and the outline follows
        /// the active image.
        /// </summary>
        public void SetActiv(bool active)
        {
            _activeTabImage.gameObject.SetActive(active);
            _disableTabImage.gameObject.SetActive(!active);
            _activeTabOutline.enabled = active;
        }        

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
