/*
 * Builds the lobby store screen from the meta-server login response: one button per package in the
 * IAP, coins, chests and special-offer sections, with every package also registered in
 * StoreManager. IAP buttons get prices by matching billing product details to each package's
 * ExternalCode, either from the products available at init or from later product list updates.
 * Special-offer buttons are destroyed and rebuilt whenever the player meta state reports new offer
 * data, and the offer timer restarts with the new refresh time. Visibility follows the top bar's
 * screen changes, with every Show and Hide raising VisibilityChanged.
 */
using System;
using System.Collections.Generic;
using Analytics.Events.Objects;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Requests;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.UI.MetaTopBar;
using MideRel.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Store
{
	public class StoreUiManager : MonoSingleton<StoreUiManager>
	{
		#region Serialized Fields

		/// <summary>
		/// Prefabs cloned once per package; the internal prefab is shared by the coins and chests
		/// sections.
		/// </summary>
		[SerializeField]
		[Header("Store Button Prefabs")]
		private InternalStoreButton _internalStoreButtonPrefab;
		
		[SerializeField]
		private SpecialOfferStoreButton _specialOfferStoreButtonPrefab;
		
		[SerializeField]
		private IAPStoreButton _iapStoreButtonPrefab;

		/// <summary>
		/// Root object toggled by Show and Hide; the holders below are the parents new buttons are
		/// attached to.
		/// </summary>
		[SerializeField]
		[Header("Nested Holders")]
		private GameObject _container;

		[SerializeField]
		private Transform _iapPurchaseButtonsContentHolder;

		[SerializeField]
		private Transform _coinsPurchaseButtonsContentHolder;

		[SerializeField]
		private Transform _chestsPurchaseButtonsContentHolder;

		[SerializeField]
		private Transform _specialOfferPurchaseButtonsContentHolder;

		[SerializeField]
		private StoreConfirmButton _confirmButton;

		[SerializeField]
		private SpecialOfferTimer _specialOfferTimer;
		
		#endregion
		
		#region Events and Delegates

		/// <summary>
		/// Static, and raised only at the end of an InternalInit that found login data, not on the
		/// early return.
		/// </summary>
		public static event Action Initialized;
		
		public event Action<bool> VisibilityChanged;

		#endregion
		
		#region Private
		
		/// <summary>
		/// Walked by InternalSetupStoreIapButtons to apply prices to each IAP button.
		/// </summary>
		private List<BaseStoreButton<IapStorePackageData>> _iapStoreButtonList;
		private List<BaseStoreButton<InternalStorePackageData>> _coinsStoreButtonList;
		private List<BaseStoreButton<InternalStorePackageData>> _chestsStoreButtonList;
		/// <summary>
		/// Replaced wholesale on each special-offer refresh; the old buttons in it are destroyed
		/// first.
		/// </summary>
		private List<BaseStoreButton<InternalStorePackageData>> _specialOfferStoreButtonList;

		#endregion

		#region Public Methods

		protected override void InternalInit()
		{
			// Subscribed before the login check, so the screen still shows and hides even when no
			// store data could be loaded.
			MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;

			LoginResponse loginResponse = MetaServerWrapper.LoginResponse;

			if (loginResponse == null)
			{
				Debug.LogError("Tried to Init StoreUiManager but LoginResponse is null, cannot populate relevant data");
				
				// Leaves the button lists null; nothing further is built or subscribed in this
				// case.
				return;
			}
			
			_iapStoreButtonList = InternalSetupStoreButtons(loginResponse.IapStore, _iapPurchaseButtonsContentHolder, _iapStoreButtonPrefab);
			InternalSetupStoreButtons(loginResponse.CoinsStore, _coinsPurchaseButtonsContentHolder, _internalStoreButtonPrefab);
			InternalSetupStoreButtons(loginResponse.ChestsStore, _chestsPurchaseButtonsContentHolder, _internalStoreButtonPrefab);

			_specialOfferStoreButtonList = InternalSetupStoreButtons(loginResponse.SpecialOffersStore.Packages, _specialOfferPurchaseButtonsContentHolder, _specialOfferStoreButtonPrefab);
			
			_specialOfferTimer.Init(loginResponse.SpecialOffersStore.TimeUntilRefresh);
			
			// The handler is attached only after the login data is pushed, so it reacts to later
			// offer updates.
			PlayerMetaStateClientManager.ClientInstance.UpdateSpecialOfferStoreData(loginResponse.SpecialOffersStore);
			PlayerMetaStateClientManager.ClientInstance.SpecialOffersStoreDataUpdated += OnSpecialOffersStoreDataUpdated;

			// Attached before StoreManager.Init runs, so any product list update raised from then
			// on reaches OnProductListUpdatedEvent.
			StoreManager.BillingManager.ProductListUpdatedEvent += OnProductListUpdatedEvent;
			bool areProductsAvailable = StoreManager.Init(null);
			
			// When Init returns false, prices are applied straight away from the billing manager's
			// current AvailableProducts list.
			if (!areProductsAvailable)
			{
				InternalSetupStoreIapButtons(StoreManager.BillingManager.AvailableProducts);
			}
			
			Initialized.SafeInvoke();
		}

		#endregion
		
		#region Private Methods

		private void OnSpecialOffersStoreDataUpdated(SpecialOffersStoreData specialOffersStoreData)
		{
			// Each old package is removed from StoreManager before its button is destroyed,
			// keeping StoreManager's package set in step with the buttons on screen.
			foreach (BaseStoreButton<InternalStorePackageData> storeButton in _specialOfferStoreButtonList)
			{
				StoreManager.RemoveStorePackageData(storeButton.BaseStorePackageData);
			
				Destroy(storeButton.gameObject);
			}
			
			_specialOfferStoreButtonList.Clear();
			
			_specialOfferStoreButtonList = InternalSetupStoreButtons(specialOffersStoreData.Packages, _specialOfferPurchaseButtonsContentHolder, _specialOfferStoreButtonPrefab);
			
			_specialOfferTimer.Init(specialOffersStoreData.TimeUntilRefresh);
		}
		
		
		private void OnChangeInMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
		{
			// Any meta screen other than Store hides this one.
			if (metaScreenType == MetaScreenType.Store)
			{
				Show();
			}
			else
			{
				Hide();
			}
		}
		
		private void OnProductListUpdatedEvent(MideRel.Billing.BillingEventArgs.ProductListUpdatedEventArgs productListUpdatedEventArgs)
		{
			InternalSetupStoreIapButtons(productListUpdatedEventArgs.StoreProductDetailList);
		}

		/// <summary>
		/// Prices are best effort per button: a button that fails a check is logged and skipped
		/// while the rest are still priced. Example: with three IAP buttons and a product list
		/// lacking the second button's ExternalCode, the first and third get their FormattedPrice
		/// and the second logs an error.
		/// </summary>
		private void InternalSetupStoreIapButtons(List<MideRel.Billing.ProductObject.StoreProductDetails> availableStoreProductDetailList)
		{
			// Returns quietly if no IAP buttons were built yet, for instance when the login
			// response was missing.
			if (_iapStoreButtonList.IsNullOrEmpty())
			{
				return;
			}

			if (availableStoreProductDetailList == null)
			{
				Debug.LogWarning("Got a null list of products");
				return;
			}

			foreach (var iapStoreButton in _iapStoreButtonList)
			{
				// The list is typed by the base button class, and SetPrice is only reached through
				// IAPStoreButton.
				var specificIapStoreButton = (iapStoreButton as IAPStoreButton);
				if (specificIapStoreButton == null)
				{
					Debug.LogError("BaseStoreButton button is not of type IAPStoreButton");
					continue;
				}

				var iapStorePackageData = specificIapStoreButton.BaseStorePackageData;
				if (iapStorePackageData == null)
				{
					Debug.LogError("BaseStorePackageData is not of type IapStorePackageData");
					continue;
				}

				// Linear search by product id; if several products share an id, the first one
				// wins.
				var storeProductDetails = availableStoreProductDetailList.Find(x => x.ProductId == iapStorePackageData.ExternalCode);
				if (storeProductDetails == null)
				{
					Debug.LogErrorFormat("StoreProductDetailList does not contain a product for ExternalCode: {0}", iapStorePackageData.ExternalCode);
					continue;
				}

				specificIapStoreButton.SetPrice(storeProductDetails.FormattedPrice);
			}
		}

		/// <summary>
		/// Registers each package with StoreManager, clones the prefab under the holder and sets it
		/// up with that package, returning the buttons in array order; an empty array yields an
		/// empty list and no buttons.
		/// </summary>
		private List<BaseStoreButton<TStorePackageData>> InternalSetupStoreButtons<TStorePackageData>(
			TStorePackageData[] baseStorePackageDatas,
			Transform holder,
			BaseStoreButton<TStorePackageData> baseStoreButtonPrefab
			) where TStorePackageData : BaseStorePackageData
		{
			List<BaseStoreButton<TStorePackageData>> result = new List<BaseStoreButton<TStorePackageData>>();
			
			foreach (TStorePackageData storePackageData in baseStorePackageDatas)
			{
				StoreManager.AddStorePackageData(storePackageData);
			
				BaseStoreButton<TStorePackageData> storeButton = Instantiate(baseStoreButtonPrefab);
				storeButton.transform.SetParent(holder);
				storeButton.Setup(storePackageData);
				
				result.Add(storeButton);
			}

			return result;
		}

		public void Show()
		{
			_container.SetActive(true);
			
			// Raises VisibilityChanged with the new state after the container has been toggled.
			VisibilityChanged.SafeInvoke(true, true);
		}
		
		public void Hide()
		{
			_container.SetActive(false);
			
			VisibilityChanged.SafeInvoke(false, true);
		}

		protected override void InternalOnDestroy()
		{
			// Clearing the instance event drops every outside subscriber at once.
			VisibilityChanged = null;
			PlayerMetaStateClientManager.ClientInstance.SpecialOffersStoreDataUpdated -= OnSpecialOffersStoreDataUpdated;
			
			StoreManager.BillingManager.ProductListUpdatedEvent -= OnProductListUpdatedEvent;
			
			// The top bar is only unsubscribed while its singleton instance is still non-null.
			if (MonoSingleton<MetaTopBarUIManager>.instance != null)
			{
				MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
			}
		}
		
		#endregion
	}
}
