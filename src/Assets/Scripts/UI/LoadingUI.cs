using UnityEngine;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// The in-game loading screen (GameUIManager): shown while the game loads, or while the player moves to a squad's
    /// game after accepting an invite.
    /// </summary>
    public class LoadingUI : MonoBehaviour
    {
        [SerializeField, Tooltip("The label shown while joining a squad")]
        private GameObject _joiningSquadLabel;

        public void SetActive(bool isActive)
        {
            if (!isActive && _joiningSquadLabel != null)
            {
                _joiningSquadLabel.SetActive(false);
            }

            gameObject.SetActive(isActive);
        }

        public void ShowJoiningSquad()
        {
            SetActive(true);
            if (_joiningSquadLabel != null)
            {
                _joiningSquadLabel.SetActive(true);
            }
        }
    }
}
