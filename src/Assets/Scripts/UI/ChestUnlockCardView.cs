using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// One card shown while a chest is unlocked. Setup resets every visual on each call, so calling
    /// it again on the same view leaves nothing from the previous card.
    /// </summary>
    public class ChestUnlockCardView : MonoBehaviour
    {
        /// <summary>
        /// The text component displaying the received amount of the card
        /// </summary>
        public Text CardQuantityText => _cardQuantityText;

        #region serialized fields
        /// <summary>
        /// The gameobjects containing the card background visuals
        /// </summary>
        [SerializeField]
        [Tooltip("The gameobjects containing the card background visuals")]
        private ChestUnlockUi.CardTypeVisual[] _cardTypeBackgroundVisuals;

        /// <summary>
        /// The card's ability image sprite renderer
        /// </summary>
        [SerializeField]
        [Tooltip("The card's ability image sprite renderer")]
        private SpriteRenderer _abilityImageSpriteRenderer;

        /// <summary>
        /// The card's coin image container
        /// </summary>
        [Tooltip("The card's coin image container")]
        [SerializeField]
        private GameObject _coinImageContainer;

        /// <summary>
        /// The card's gem image container
        /// </summary>
        [Tooltip("The card's gem image container")]
        [SerializeField]
        private GameObject _gemImageContainer;

        /// <summary>
        /// The text component displaying the received amount of the card
        /// </summary>
        [Tooltip("The text component displaying the received amount of the card")]
        [SerializeField]
        private Text _cardQuantityText;

        /// <summary>
        /// The container holding the NEW visual
        /// </summary>
        [SerializeField]
        [Tooltip("The container holding the NEW visual")]
        private GameObject _newVisual;

        [Space]
        [Header("Focus card detail fields")]
        /// <summary>
        /// The text component displaying the card's item name
        /// </summary>
        [SerializeField]
        [Tooltip("The text component displaying the card's item name")]
        private Text _itemNameText;

        /// <summary>
        /// The text component displaying the card's unit type (for ability cards)
        /// </summary>
        [Tooltip("The text component displaying the card's unit type (for ability cards)")]
        [SerializeField]
        private Text _abilityUnitText;

        /// <summary>
        /// The text component displaying the card's armory level (for ability cards)
        /// </summary>
        [SerializeField]
        [Tooltip("The text component displaying the card's armory level (for ability cards)")]
        private Text _abilityLevelText;

        /// <summary>
        /// The text component displaying the card's armory quantity (for ability cards)
        /// </summary>
        [SerializeField]
        [Tooltip("The text component displaying the card's armory quantity (for ability cards)")]
        private Text _abilityQuantityText;

        /// <summary>
        /// The container holding the received card's quantity bar
        /// </summary>
        [Tooltip("The container holding the received card's quantity bar")]
        [SerializeField]
        private GameObject _abilityQuantityBarContainer;

        /// <summary>
        /// The slider controlling the bar showing the card's inventory quantity
        /// </summary>
        [SerializeField]
        [Tooltip("The slider controlling the bar showing the card's inventory quantity")]
        private Slider _abilityQuantityBarSlider;

        [Space]
        [Header("Card renderers")]
        /// <summary>
        /// The renderers for the outer card frame
        /// </summary>
        [SerializeField]
        [Tooltip("The renderers for the outer card frame")]
        private Renderer[] _cardOuterFrameRenderers;

        /// <summary>
        /// The renderers for the inner card frame
        /// </summary>
        [SerializeField]
        [Tooltip("The renderers for the inner card frame")]
        private Renderer[] _cardInnerFrameRenderers;
        #endregion
        
        /// <summary>
        /// abilityType is only used for Army and Monster cards. materialIndex picks the frame
        /// material through ChestUnlockUi.
        /// </summary>
        public void Setup(ChestUnlockUi chestUnlockUi, ChestUnlockUi.CardType cardType, int amount,
            AbilityType abilityType = AbilityType.None, bool isNew = false, int materialIndex = 0)
        {   
            SetCardBackground(cardType);
            SetContent(cardType, abilityType);
            SetQuantityText(cardType, amount);
            SetNewVisualVisibility(isNew);
            SetCardFrameMaterials(chestUnlockUi, materialIndex);
        }

        private void SetCardFrameMaterials(ChestUnlockUi chestUnlockUi, int materialIndex)
        {
            // The last flag tells ChestUnlockUi which frame set it is given: true for outer, false
            // for inner.
            chestUnlockUi.SetCardFrameRendererMaterials(_cardOuterFrameRenderers, materialIndex, true);
            chestUnlockUi.SetCardFrameRendererMaterials(_cardInnerFrameRenderers, materialIndex, false);
        }

        private void SetNewVisualVisibility(bool isNew)
        {
            _newVisual.SetActive(isNew);
        }

        private void SetQuantityText(ChestUnlockUi.CardType cardType, int amount)
        {
            // Coins and Gems read as a gain and other types as a count. N0 adds group separators
            // with no decimals, e.g. 1500 coins gives "+1,500" and 3 army cards give "x3". The
            // separator depends on the current culture.
            string prefix = cardType == ChestUnlockUi.CardType.Coins ||
                            cardType == ChestUnlockUi.CardType.Gems
                ? "+"
                : "x";
            _cardQuantityText.text = $"{prefix}{amount:N0}";
        }

        private void SetContent(ChestUnlockUi.CardType cardType, AbilityType abilityType)
        {
            // Hide all content visuals first, so the switch below enables at most one. A card type
            // not listed in the switch shows no content.
            _coinImageContainer.SetActive(false);
            _gemImageContainer.SetActive(false);
            // Cleared before the sprite is loaded, so the previous sprite is not shown while
            // loading. It also stays empty when abilityType is None.
            _abilityImageSpriteRenderer.sprite = null;
            switch (cardType)
            {
                case ChestUnlockUi.CardType.Army:
                case ChestUnlockUi.CardType.Monster:
                    TrySetAbilitySprite(abilityType);
                    break;

                case ChestUnlockUi.CardType.Coins:
                    _coinImageContainer.SetActive(true);
                    break;

                case ChestUnlockUi.CardType.Gems:
                    _gemImageContainer.SetActive(true);
                    break;
            }
        }

        private void TrySetAbilitySprite(AbilityType abilityType)
        {
            // No ability means the renderer stays empty, as cleared by SetContent.
            if (abilityType == AbilityType.None)
            {
                return;
            }

            // The sprite is assigned in the Done callback, which may run after Setup has returned.
            ArmorySpriteManager.GetAbilityImage(abilityType).Done(abilityImageSprite =>
            {
                _abilityImageSpriteRenderer.sprite = abilityImageSprite;
            });
        }

        private void SetCardBackground(ChestUnlockUi.CardType cardBackgroundType)
        {
            ChestUnlockUi.CardTypeVisual cardTypeVisual;
            // Hide every background first, so at most one stays visible afterwards.
            for (int i = 0; i < _cardTypeBackgroundVisuals.Length; i++)
            {
                cardTypeVisual = _cardTypeBackgroundVisuals[i];
                cardTypeVisual.CardVisual.SetActive(false);
            }

            // Takes the first visual with a matching type. If none matches, all backgrounds stay
            // hidden.
            cardTypeVisual =
                _cardTypeBackgroundVisuals.ToList().Find(visual => visual.CardType == cardBackgroundType);
            if (cardTypeVisual != null)
            {
                cardTypeVisual.CardVisual.SetActive(true);
            }
        }
    }
}
