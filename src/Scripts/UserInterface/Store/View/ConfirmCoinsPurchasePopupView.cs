/*
 * Fills the coins-for-gems confirmation popup and shows it through the base class, which later
 * runs the stored callbacks on confirm or close.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using Assets.Scripts.Managers;

namespace Cobra.Scripts.UI.Store
{
	/// <summary>
	/// Confirm coins purchase popup view class.
	/// </summary>
	public class ConfirmCoinsPurchasePopupView : BaseStorePopupView 
	{
		[Tooltip ("Coins pile image")]
        [SerializeField]
        private Image _goldPileImage;

		[Tooltip ("Coins amount text")]
        [SerializeField]
        private TextMeshProUGUI _coinsAmountText;

		[Tooltip ("Price in gems text")]
        [SerializeField]
        private TextMeshProUGUI _gemsPriceText;
        
        public void Show(int coinsAmountToBy, float gemsPrice, Action confirmCallback, Action closeCallback = null)
        {
            // Callbacks are replaced on every show, so a previous popup's callbacks never fire for
            // this one.
            _confirmCallback = confirmCallback;
            _closeCallback = closeCallback;

            // The coin pile sprite is picked by gem price, not by coin amount.
            _goldPileImage.sprite = MonoSingleton<SpriteManager>.instance.GetStoreCoinsImageForAmount(gemsPrice);

            _coinsAmountText.text = string.Format("x {0}", coinsAmountToBy);
            // Invariant culture keeps a decimal point in every locale, so 2.5 shows as 2.5 rather
            // than 2,5.
            _gemsPriceText.text = gemsPrice.ToString(CultureInfo.InvariantCulture);
            Show();
        }
	}
}
