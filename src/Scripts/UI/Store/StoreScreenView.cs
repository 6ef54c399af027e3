/*
 * Builds and shows the store screen. ApplyModel tears down the previous groups and instantiates
 * one layout per store group in a fixed order, registering each group that builds without errors
 * under its item type. Show switches between the store and a complete-the-tutorial message and can
 * scroll to a registered group. ScrollToShopType then moves the scroll rect by a fixed step each
 * frame until that group's title reaches a marker. Popups and animation values are exposed as
 * properties for the controller created in InitializeController.
 */
using System.Collections;
using System.Collections.Generic;
using Cobra.Scripts.UI.Leaderboards;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cobra.Scripts.UI.Store
{
    //---------------------------------------------------------------------
    // main store screen view
    //---------------------------------------------------------------------
    public class StoreScreenView : BaseScreenView
    {
        /// <summary>
        /// Groups with this many items or more use the six-element layout, and smaller ones use the
        /// 3-or-5 layout.
        /// </summary>
        private const int MAX_ITEMS_COUNT = 6;
        
        [Tooltip("Store scroll rect")] [SerializeField]
        private ScrollRect _storeScrollRect;

        [Tooltip("Store's scrollable content")] [SerializeField]
        private RectTransform _storeScrollListContent;

        [Tooltip("Prefab for group with layout for 3 or 5 elements")] [SerializeField]
        private GameObject _storeGroup3or5ItemsPrefab;

        [Tooltip("Prefab for group with layout for 6 elements")] [SerializeField]
        private GameObject _storeGroup6ItemsPrefab;

        [Tooltip("Not enough resources popup")] [SerializeField]
        private NotEnoughResourcePopupView _notEnoughResourcePopup;

        [Tooltip("Confirm coins purchase popup")] [SerializeField]
        private ConfirmCoinsPurchasePopupView _confirmCoinsPurchasePopup;

        [Tooltip("Get chest popup")] [SerializeField]
        private GetChestPopupView _getChestPopup;

        [Tooltip("Canvas's scaler")] [SerializeField]
        private CanvasScaler _canvasScaler;

        [Tooltip("Text that should be shown to player when he comes to store before finishing tutorial")] [SerializeField]
        private TextMeshProUGUI _completeTutorialText;

        [Tooltip("When making scroll to shop, shop title's transform is set to this point")] [SerializeField]
        private Transform _itemsScrollToPoint;

        /// <summary>
        /// Step in normalized scroll units per frame; at 0.05, crossing the whole range from one
        /// end to the other takes 20 frames.
        /// </summary>
        [Tooltip("Scroll to shop speed")] [SerializeField] [Range(0.05f, 0.1f)]
        private float _scrollToShopSpeed = 0.05f;
        
        private float _animationDepth;

        /// <summary>
        /// Item types of the applied groups in the order ApplyModel visited them, including groups
        /// whose views failed to build.
        /// </summary>
        private IList<StoreItemType> _storeGroupIndexByType = new List<StoreItemType>();

        /// <summary>
        /// Group views that built without errors, by item type; Cleanup and ScrollToShopType use
        /// this, and a type without an entry cannot be scrolled to.
        /// </summary>
        private IDictionary<StoreItemType, BaseStoreItemsGroupView> _shopViews =
            new Dictionary<StoreItemType, BaseStoreItemsGroupView>();

        public NotEnoughResourcePopupView NotEnoughResourcePopup => _notEnoughResourcePopup;
        public ConfirmCoinsPurchasePopupView ConfirmCoinsPurchasePopup => _confirmCoinsPurchasePopup;
        public GetChestPopupView GetChestPopup => _getChestPopup;
        public bool IsModelApplied { get; private set; } = false;
        public bool IsVisible { get; private set; } = false;
        public float AnimationDepth => _animationDepth;
        public CanvasScaler AnimationCanvasScaler => _canvasScaler;

        //---------------------------------------------------------------------
        // hide screen
        //---------------------------------------------------------------------
        public void Hide()
        {
            gameObject.SetActive(false);
            IsVisible = false;
        }

        //---------------------------------------------------------------------
        // show screen
        //---------------------------------------------------------------------
        public void Show(bool isTutorialActive, StoreItemType scrollTo)
        {
            _completeTutorialText.gameObject.SetActive(isTutorialActive);
            // During the tutorial the scroll view is hidden, so no store items can be reached.
            _storeScrollRect.gameObject.SetActive(!isTutorialActive);

            // Activated before scrolling because Unity does not start coroutines on an inactive
            // GameObject.
            gameObject.SetActive(true);
            IsVisible = true;

            if (scrollTo != StoreItemType.None)
            {
                ScrollToShopType(scrollTo);
            }
        }

        //---------------------------------------------------------------------
        // set current store model to store screen
        //---------------------------------------------------------------------
        public void ApplyModel(StoreModel storeModel, bool setupGemsStore = false)
        {
            // Cleanup runs first so a repeated apply does not register a type twice, which would
            // make the dictionary Add throw.
            Cleanup();

            DisplayItemsGroup(storeModel.AbilitiesStore);
            _storeGroupIndexByType.Add(storeModel.AbilitiesStore.ItemsType);

            DisplayItemsGroup(storeModel.ChestsStore);
            _storeGroupIndexByType.Add(storeModel.ChestsStore.ItemsType);

            // When requested, gems sit between chests and coins in the scroll list, since each
            // group is appended under the content in call order.
            if (setupGemsStore)
            {
                SetupGemsStoreModel(storeModel);
            }

            DisplayItemsGroup(storeModel.CoinsStore);
            _storeGroupIndexByType.Add(storeModel.CoinsStore.ItemsType);

            IsModelApplied = true;
        }

        //---------------------------------------------------------------------
        // cleanup store before applying new model
        //---------------------------------------------------------------------
        private void Cleanup()
        {
            // Unity defers Destroy to the end of the frame, so old groups still exist alongside
            // the new ones until then.
            foreach (var shopView in _shopViews)
            {
                Destroy(shopView.Value.gameObject);
            }

            _shopViews.Clear();

            _storeGroupIndexByType.Clear();
        }

        private void SetupGemsStoreModel(StoreModel storeModel)
        {
            DisplayItemsGroup(storeModel.GemsStore);
            _storeGroupIndexByType.Add(storeModel.GemsStore.ItemsType);
        }

        //---------------------------------------------------------------------
        // create required group and put it on scroll view
        //---------------------------------------------------------------------
        private void DisplayItemsGroup(StoreItemsGroupModel group)
        {
            // 5 items use the 3-or-5 layout, and 7 use the six layout, which places four items in
            // its second row.
            var layoutInstance = group.Items.Count >= MAX_ITEMS_COUNT
                ? _storeGroup6ItemsPrefab
                : _storeGroup3or5ItemsPrefab;
            var storeGroupGameObject = Instantiate(layoutInstance);
            if (storeGroupGameObject == null)
            {
                Debug.LogError("Can't instantiate layout for group " + group.Title);
                return;
            }

            // Assumes the prefab root carries a BaseStoreItemsGroupView; without one, the
            // ApplyModel call on the next line fails.
            var storeGroupView = storeGroupGameObject.GetComponent<BaseStoreItemsGroupView>();
            storeGroupView.ApplyModel(group);

            // A group that reported errors while building is dropped and never registered, and
            // ApplyModel continues with the next group.
            if (storeGroupView.HasErrors)
            {
                Destroy(storeGroupView.gameObject);
                return;
            }

            // worldPositionStays false keeps the prefab's local layout values under the scroll
            // content instead of preserving its world position.
            storeGroupView.transform.SetParent(_storeScrollListContent, false);
            // Add throws ArgumentException if two groups in one model share an ItemsType.
            _shopViews.Add(group.ItemsType, storeGroupView);
        }

        //---------------------------------------------------------------------
        // do scroll to shop by shop type
        //---------------------------------------------------------------------
        public void ScrollToShopType(StoreItemType shopType)
        {
            if (!_shopViews.ContainsKey(shopType))
            {
                return;
            }

            var shopView = _shopViews[shopType];

            // Both positions are in world space: a title above the marker needs the content moved
            // down, a title below needs it moved up, and equal heights start no scroll.
            var shopTitlePosition = shopView.GroupTitleTransform.position;
            if (shopTitlePosition.y > _itemsScrollToPoint.position.y)
            {
                StartCoroutine(ScrollTransformDown(shopView.GroupTitleTransform, _itemsScrollToPoint.position.y));
            }
            else if (shopView.GroupTitleTransform.position.y < _itemsScrollToPoint.position.y)
            {
                StartCoroutine(ScrollTransformUp(shopView.GroupTitleTransform, _itemsScrollToPoint.position.y));
            }
        }

        //---------------------------------------------------------------------
        // coroutine for scrolling down to target
        //---------------------------------------------------------------------
        private IEnumerator ScrollTransformDown(Transform scrolledTransform, float scrollToY)
        {
            // The title position is read every frame because the scroll itself moves it; the loop
            // stops once the title reaches the marker or the scroll is at its top (1), so the last
            // step can overshoot by up to one step.
            while (scrolledTransform.position.y > scrollToY && _storeScrollRect.verticalNormalizedPosition < 1.0f)
            {
                _storeScrollRect.verticalNormalizedPosition += _scrollToShopSpeed;
                yield return null;
            }
        }

        //---------------------------------------------------------------------
        // coroutine for scrolling up to target
        //---------------------------------------------------------------------
        private IEnumerator ScrollTransformUp(Transform scrolledTransform, float scrollToY)
        {
            // Mirror of ScrollTransformDown: lowers the normalized position toward the bottom (0)
            // until the title rises to the marker.
            while (scrolledTransform.position.y < scrollToY && _storeScrollRect.verticalNormalizedPosition > 0)
            {
                _storeScrollRect.verticalNormalizedPosition -= _scrollToShopSpeed;
                yield return null;
            }
        }

        protected override BaseScreenController InitializeController()
        {
            // Returns a new controller bound to this view on each call.
            return new StoreScreenController(this);
        }
    }
}
