using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Types;
using UnityEngine;
using UnityEngine.UI;
using ChestType = Assets.Scripts.Networking.Meta.Types.ChestType;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// A pop up showing a chest image and a text.
    /// </summary>
    public class ChestPopupUi : MonoBehaviour
    {
        /// <summary>
        /// The image the pop up is showing
        /// </summary>
        [SerializeField]
        private Image _chestImage;

        /// <summary>
        /// The text the pop up displays
        /// </summary>
        [SerializeField]
        private Text _chestText;

        /// <summary>
        /// Set the chest image and text of the component
        /// </summary>
        /// <param name="chestType">The type of chest to set the image to</param>
        /// <param name="popupText">The text to display on the chest</param>
        public void Setup(ChestType chestType, string popupText)
        {
            // The sprite comes from the SpriteManager singleton, so that instance must exist
            // before Setup is called.
            _chestImage.sprite = SpriteManager.instance.GetChestImage(chestType);
            // The text is shown exactly as passed, with no formatting added.
            _chestText.text = popupText;
        }
    }
}
