/*
 * Fills four Image components for an ability. The icon sprite comes asynchronously from
 * ArmorySpriteManager, and the two frame outlines and the background come from SpriteManager.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Abilities
{
    public class AbilityIcon : MonoBehaviour
    {
        [SerializeField]
        private Image _frameLeft;

        [SerializeField]
        private Image _frameRight;

        [SerializeField]
        private Image _frameBackground;

        [SerializeField]
        private Image _abilityIcon;

        public void SetAbilityIcon(AbilityType abilityType)
        {
            SpriteManager spriteManager = MonoSingleton<SpriteManager>.instance;
            // All four sprites are assigned together once the icon promise resolves, so the frames
            // keep their previous sprites until then.
            ArmorySpriteManager.GetAbilityImage(abilityType).Done(abilityIconSprite =>
            {
                _abilityIcon.sprite = abilityIconSprite;
                _frameLeft.sprite = spriteManager.GetAbilityImageOutlineImage(abilityType);
                _frameRight.sprite = spriteManager.GetAbilityImageOutlineImage(abilityType);
                _frameBackground.sprite = spriteManager.GetAbilityTypeBackgroundImage(abilityType);
            });
        }
    }
}
