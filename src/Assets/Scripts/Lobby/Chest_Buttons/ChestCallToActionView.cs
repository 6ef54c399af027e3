/*
 * Fills a chest's call-to-action light and glow images with sprites for the chest type, and starts
 * or stops its animation. The first light and glow pair is required. The second pair is optional
 * and only shown when a second chest is present, using the same type's sprites.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Chest_Buttons
{
    public class ChestCallToActionView : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The image component displaying the chest light")]
        private Image _chestLightImage;

        [Tooltip("The image component displaying the chest glow")]
        [SerializeField]
        private Image _chestGlowImage;

        [SerializeField]
        [Tooltip("The image component displaying the chest light")]
        private Image _chestSecondLightImage;

        [Tooltip("The image component displaying the chest glow")]
        [SerializeField]
        private Image _chestSecondGlowImage;

        [Tooltip("The animator controlling the call to action animation")]
        [SerializeField]
        private Animator _callToActionAnimator;

        public void Setup(ChestType chestType, bool hasSecondChest)
        {
            // Unity's overloaded ! treats unassigned or destroyed references as missing. In that
            // case no sprites are set at all.
            if (!_chestLightImage || !_chestGlowImage)
            {
                Debug.LogError("Missing Image references for second chest on lobby's chest call to action component for first chest");
                return;
            }

            _chestLightImage.sprite = MonoSingleton<SpriteManager>.instance.GetChestLightSprite(chestType);
            _chestGlowImage.sprite = MonoSingleton<SpriteManager>.instance.GetChestGlowSprite(chestType);

            // If the second pair is not wired, this is only an error when a second chest was asked
            // for.
            if (!_chestSecondLightImage || !_chestSecondGlowImage)
            {
                if (hasSecondChest)
                    Debug.LogError("Missing Image references for second chest on lobby's chest call to action component for second chest");

                return;
            }

            // Enabled or disabled on every call, so a second chest that goes away hides its images
            // again.
            _chestSecondLightImage.enabled = hasSecondChest;
            _chestSecondGlowImage.enabled = hasSecondChest;

            if (!hasSecondChest)
                return;

            _chestSecondLightImage.sprite = MonoSingleton<SpriteManager>.instance.GetChestLightSprite(chestType);
            _chestSecondGlowImage.sprite = MonoSingleton<SpriteManager>.instance.GetChestGlowSprite(chestType);
        }

        public void SetActive(bool active)
        {
            // Toggles the animator's Play parameter instead of the GameObject, so the view keeps
            // its layout.
            _callToActionAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.Play, active);
        }
    }
}
