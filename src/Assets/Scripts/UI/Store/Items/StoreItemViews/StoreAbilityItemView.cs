/*
 * Fills an ability card with the ability's name, artwork, rarity frame and colors, and upgrade
 * progress. It also sets a card background chosen by whether the ability is a monster or army
 * ability, the price with its currency icon, and the owning unit's picture. Both ApplyModel and
 * model change events run UpdateData after the base class has recolored the price. UpdateData
 * redraws the default look and then lays the sold-out look on top for sold-out items. Ability and
 * unit sprites come from ArmorySpriteManager calls whose results are assigned in Done callbacks;
 * frames, backgrounds and currency icons come from the SpriteManager singleton.
 */
using Assets.Scripts.Managers;
using UnityEngine;
using Assets.Scripts.Units;
using TMPro;
using UnityEngine.UI;
using Assets.Scripts.Types;

namespace Cobra.Scripts.UI.Store {
	public class StoreAbilityItemView : BaseStoreItemView {
		[Tooltip("Image component displays ability")]
		[SerializeField] private Image _abilityImage;

		[Tooltip("Text contains ability name")]
		[SerializeField] private TextMeshProUGUI _abilityNameText;
		[Tooltip("Text contains ability rarity")]
		[SerializeField] private TextMeshProUGUI _abilityRarityText;

		[Tooltip("Currency logo")]
		[SerializeField] private Image _purchaseCurrencyTypeImage;

		[Tooltip("Slider displays ability update progress")]
		[SerializeField] private Slider _abilityProgressSlider;
		[Tooltip("Text displays ability update progress")]
		[SerializeField] private TextMeshProUGUI _abilityProgressText;

		[Tooltip("Color for common ability text")]
		[SerializeField] private Color _commonAbilityTextColor;
		[Tooltip("Color for epic ability text")]
		[SerializeField] private Color _epicAbilityTextColor;
		[Tooltip("Color for legendary ability text")]
		[SerializeField] private Color _legendaryAbilityTextColor;

		[Tooltip("Upgrade available icon")]
		[SerializeField] private Image _upgradeIconImage;

		[Tooltip("Image of slider's bar")]
		[SerializeField] private Image _progressBarImage;
		[Tooltip("Slider's background image")]
		[SerializeField] private Image _progressBarBgImage;

		[Tooltip("Color for slider to display in no update mode")]
		[SerializeField] private Color _noUpdateSlideColor;
		[Tooltip("Color for slider's background to display in no update mode")]
		[SerializeField] private Color _noUpdateSliderBgColor;

		[Tooltip("Card's top frame part image")]
		[SerializeField] private Image _topCardFramePart;
		[Tooltip("Card's bottom frame part image")]
		[SerializeField] private Image _bottomCardFramePart;
		[Tooltip("Card's background image")]
		[SerializeField] private Image _cardBackground;

		[Tooltip("Material to apply on UI elements that have to be turned to B&W appearance when item sold out")]
		[SerializeField] private Material _blackAndWhiteUiMaterial;
		[Tooltip("Elements black and white material will be applied on when item in soldout state")]
		[SerializeField] private Image[] _imagesAffectedBySoldOutState;
		[SerializeField] [Tooltip("Elements that will be turned OFF in sold out state")] private GameObject[] _turnOffElementsInSoldOut;
		[Tooltip("Elements that will be turned ON in sold out state")]
		[SerializeField] private GameObject[] _turnOnElementsInSoldOut;

		[Tooltip("Sprite used to display common ability's frame")]
		[SerializeField] private Sprite _commonAbilityFrameSprite;
		[Tooltip("Sprite used to display rare ability's frame")]
		[SerializeField] private Sprite _rareAbilityFrameSprite;
		[Tooltip("Sprite used to display legendary ability's frame")]
		[SerializeField] private Sprite _legendaryAbilityFrameSprite;

		[Tooltip("Sprite used to display army ability background")]
		[SerializeField] private Sprite _armyAbilityBackgroundSprite;
		[Tooltip("Sprite used to display monster ability background")]
		[SerializeField] private Sprite _monsterAbilityBackgroundSprite;

		[Tooltip("Image component displays left part of the ability frame image")]
		[SerializeField] private Image _abilityLeftFrameImage;
		[Tooltip("Image component displays right part of the ability frame image")]
		[SerializeField] private Image _abilityRightFrameImage;

		[SerializeField] [Tooltip("Image component displays ability's background")] private Image _abilityBackgroundImage;
		[SerializeField] [Tooltip("Image component displays unit's picture")] private Image _unitPictureImage;

		public override void ApplyModel(BaseStoreItemModel itemModel) {
			base.ApplyModel(itemModel);
			UpdateData();
		}

		protected override void OnModelChanged() {
			base.OnModelChanged();
			UpdateData();
		}

		/// <summary>
		/// Expects a StoreAbilityItemModel; the cast yields null for any other model type.
		/// </summary>
		private void UpdateData() {
			var model = Model as StoreAbilityItemModel;
			SetCardDefaultView(model);

			// Sold-out styling is applied after the default view, so its material swap and
			// visibility toggles override it.
			if (model.IsSoldOut) {
				SetCardSoldOutInSoldOut();
			}
		}

		private void SetCardDefaultView(StoreAbilityItemModel abilityModel) {
			_abilityNameText.text = MonoSingleton<DisplayNameManager>.instance.GetAbilityName(abilityModel.Ability);
			// The sprite is assigned only when the Done callback runs, so the image keeps its
			// previous sprite until then.
			ArmorySpriteManager.GetAbilityImage(abilityModel.Ability).Done(abilityImageSprite => {
				_abilityImage.sprite = abilityImageSprite;
			});

			var bordersSet = MonoSingleton<SpriteManager>.instance.GetCardFrameByAbilityRarity(abilityModel.Rarity);
			_topCardFramePart.sprite = bordersSet.TopFrameSprite;
			_bottomCardFramePart.sprite = bordersSet.BottomFrameSprite;

			if (abilityModel.IsMonsterAbility) {
				_cardBackground.sprite = MonoSingleton<SpriteManager>.instance.StoreCardAbilityBackground.MonsterAbilityCardBackground;
				_abilityBackgroundImage.sprite = _monsterAbilityBackgroundSprite;
			} else {
				_cardBackground.sprite = MonoSingleton<SpriteManager>.instance.StoreCardAbilityBackground.ArmyAbilityCardBackground;
				_abilityBackgroundImage.sprite = _armyAbilityBackgroundSprite;
			}
			
			_purchaseCurrencyTypeImage.sprite = MonoSingleton<SpriteManager>.instance.GetStoreCurrencyImage(abilityModel.CurrencyType);
			// The n0 format adds group separators and no decimals in the current culture; for
			// example, 1500 shows as 1,500 under en-US.
			_itemPriceText.text = string.Format("{0:n0}", abilityModel.Price);
			
			// Without valid armory data, the progress slider, text and upgrade icon keep whatever
			// they last showed.
			if (abilityModel.HasValidArmoryData) {
				SetUpdateProgress(abilityModel.AbilityCurrentProgress, abilityModel.AbilityMaxProgress);
			}

			_abilityRarityText.text = abilityModel.Rarity.ToString();
			SetUnitPicture(abilityModel.AbilityOwnerUnit);
			SetColorsByRariry(abilityModel.Rarity);
		}

		/// <summary>
		/// Swaps each listed image to the black-and-white material, hides every object in the off
		/// list and shows every object in the on list.
		/// </summary>
		private void SetCardSoldOutInSoldOut() {
			foreach (var image in _imagesAffectedBySoldOutState) {
				image.material = _blackAndWhiteUiMaterial;
			}
			foreach (var go in _turnOffElementsInSoldOut) {
				go.SetActive(false);
			}
			foreach (var go in _turnOnElementsInSoldOut) {
				go.SetActive(true);
			}
		}

		private void SetUnitPicture(UnitType unitType) {
			ArmorySpriteManager.GetUnitImage(unitType).Done(unitImageSprite => {
				_unitPictureImage.sprite = unitImageSprite;
			});
		}

		/// <summary>
		/// Picks the rarity text color and one frame sprite that is shared by the left and right
		/// frame images. Rare uses the epic text color. Any unlisted rarity falls back to the
		/// common sprite and, through the initial value, the common color.
		/// </summary>
		private void SetColorsByRariry(AbilityRarityType rarity) {
			Color frameTextColor = _commonAbilityTextColor;
			Sprite frameSprite = null;

			switch (rarity) {
				case AbilityRarityType.Common:
					frameTextColor = _commonAbilityTextColor;
					frameSprite = _commonAbilityFrameSprite;
					break;
				case AbilityRarityType.Rare:
					frameTextColor = _epicAbilityTextColor;
					frameSprite = _rareAbilityFrameSprite;
					break;
				case AbilityRarityType.Legendary:
					frameTextColor = _legendaryAbilityTextColor;
					frameSprite = _legendaryAbilityFrameSprite;
					break;
				default:
					frameSprite = _commonAbilityFrameSprite;
					break;
			}
			
			_abilityLeftFrameImage.sprite = _abilityRightFrameImage.sprite = frameSprite;
			_abilityRarityText.color = frameTextColor;
		}

		/// <summary>
		/// Shows current/max as text and on the slider, and switches to upgrade styling once
		/// current reaches max. For example, current 12 with max 10 shows 12/10, turns the upgrade
		/// icon on and uses the ColorValuesUtil colors, while current 3 with max 10 shows 3/10 with
		/// the no-update colors.
		/// </summary>
		public void SetUpdateProgress(int current, int max) {
			_abilityProgressText.text = string.Format("{0}/{1}", current, max);
			// maxValue is set before value because Unity's Slider clamps value to its range; in
			// the reverse order, current could be clipped to the old max.
			_abilityProgressSlider.maxValue = max;
			_abilityProgressSlider.value = current;

			// Reaching exactly max counts as upgradable, so 10/10 shows the icon.
			bool isUpgradable = current >= max;

			_upgradeIconImage.gameObject.SetActive(isUpgradable);
			var currentProgressColor = isUpgradable ? ColorValuesUtil._progressBarUpgradeColor : _noUpdateSlideColor;
			var currentProgressBgColor = isUpgradable ? ColorValuesUtil._progressBarBgUpgradeColor : _noUpdateSliderBgColor;
			_progressBarImage.color = currentProgressColor;
			_progressBarBgImage.color = currentProgressBgColor;
		}

		/// <summary>
		/// Makes the same purchase request as the base ItemViewClicked but takes no argument.
		/// </summary>
		public void ItemViewClick() {
			Model.RequestPurchase(_selfRectTransform.position);
		}
	}
}
