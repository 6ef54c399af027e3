/*
 * Renders the leaderboard screen: the tab buttons, a scrolling list of row prefabs, a loader, a
 * locked message, and two frozen copies of the local player's row pinned at the top and bottom.
 * Tab clicks and Show go through SwitchToTab, which raises TabSwitched to the controller. The
 * controller calls ClearTablePrefabs and ClearTable, then DisplayLeaderboardsTable when data
 * arrives. Each frame, Update compares the local player's row with detection points, so a frozen
 * row appears whenever that row scrolls out of view. Clicking a frozen row starts a coroutine that
 * scrolls the list until the local row reaches the center point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Cobra.Scripts.UI.Leaderboards
{
    public class LeaderboardsScreenView : BaseScreenView
    {
        public bool IsVisible { get; private set; }

        #region Fields

        [Tooltip("References to tabs")]
        [SerializeField]
        private LeaderboardsTableTab[] _leaderboardsTabs;
        [Tooltip("Default tab to show when leaderboards open")]
        [SerializeField]
        private LeaderboardType _defaultLeaderboardType = LeaderboardType.Local;

        [Tooltip("Prefabs represents leadrboards row")]
        [SerializeField]
        private GameObject _rowPrefab;
        [SerializeField, Tooltip("Prefab represents local player's leaderboards row")]
        private GameObject _localPlayerRowPrefab;
        [Tooltip("Prefab represents divider")]
        [SerializeField]
        private GameObject _dividerRowPrefab;

        [Tooltip("Parent for list items")]
        [SerializeField]
        private RectTransform _listItemsContentParent;

        [Tooltip("Game object contains bottom frozen row")]
        [SerializeField]
        private GameObject _bottomFrozenRowContainer;
        [Tooltip("Bottom Frozen row's LeaderboardsTableRow component")]
        [SerializeField]
        private LeaderboardsTableRow _bottomFrozenRow;
        [Tooltip("Point that is serves for end of list detection")]
        [SerializeField]
        private Transform _bottomTableDetectionPointTransform;

        [Tooltip("Game object contains top frozen row")]
        [SerializeField]
        private GameObject _topFrozenRowContainer;
        [Tooltip("Top Frozen row's LeaderboardsTableRow component")]
        [SerializeField]
        private LeaderboardsTableRow _topFrozenRow;
        [Tooltip("Point that is serves for begining of list detection")]
        [SerializeField]
        private Transform _topTableDetectionPointTransform;
        [Tooltip("Scroll rect that holding leaderboards' rows.")]
        [SerializeField]
        private ScrollRect _leaderboardsTableScrollRect;
        [Tooltip("Center of the leaderboards list")]
        [SerializeField]
        private Transform _centerTableDetectionPointTransform;

        /// <summary>
        /// Added to or taken from the scroll rect's normalized position once per frame. At 0.08, a
        /// sweep across the whole range from 1 to 0 takes about 13 frames.
        /// </summary>
        [Tooltip("Scroll speed. Used after user clicks on frozen row and local player's record comes to view")]
        [Range(0.01f, 0.1f)]
        [SerializeField]
        private float _scrollToRowSpeed = 0.08f;

        [Tooltip("")]
        [SerializeField]
        private GameObject _dnaLoaderRenderTexture;
        [Tooltip("")]
        [SerializeField]
        private GameObject _dnaLoader;
        [Tooltip("The text to display if leaderboard is still locked")]
        [SerializeField]
        private Text _lockedText;

        private LeaderboardsScreenController _controller;

        public event Action<LeaderboardType> TabSwitched;
        public event Action ViewShow;

        /// <summary>
        /// Holds only player rows, not the divider. It is set to null by ClearTable and
        /// ClearTablePrefabs, and recreated by DisplayLeaderboardsTable.
        /// </summary>
        private IList<LeaderboardsTableRow> _rows = new List<LeaderboardsTableRow> ();
        /// <summary>
        /// The local player's row in the list. While it is null, HandleFrozenRows and scrolling do
        /// nothing.
        /// </summary>
        private LeaderboardsTableRow _rowToFollow = null;

        private Coroutine _scrollCoroutine = null;

        /// <summary>
        /// Both stay at -1 until a table is displayed, and OnStickedRowClicked ignores clicks while
        /// either is negative.
        /// </summary>
        private int _currentLocalPlayerTableIndex = -1;
        private int _currentLeaderboardsTableIndexesAmount = -1;

        /// <summary>
        /// Holds only the most recently created divider, and ClearTablePrefabs destroys that one.
        /// </summary>
        private GameObject _dividorRowInstance = null;
        #endregion


        protected override void InitializeView()
        {
            base.InitializeView();

            foreach(LeaderboardsTableTab tab in _leaderboardsTabs)
            {
                tab.Clicked += GlobalLeaderboardsClicked;
            }
			// Passes false, so the default tab is not marked active here. TabSwitched is still
			// raised for it.
			SwitchToTab (_defaultLeaderboardType, false);

            // Both frozen rows stay hidden until a table with a local player row is shown and
            // scrolled.
            _bottomFrozenRowContainer.gameObject.SetActive (false);
            _topFrozenRowContainer.gameObject.SetActive (false);

        }

        public void SetLoader(bool enabled)
        {
            _dnaLoaderRenderTexture.SetActive(enabled);
            _dnaLoader.SetActive(enabled);
        }

        /// <summary>
        /// Destroys the row objects, while ClearTable only deactivates them. The controller calls
        /// this first, while _rows is still filled, so the instances are freed before ClearTable
        /// runs.
        /// </summary>
        public void ClearTablePrefabs()
        {
            if (_dividorRowInstance != null)
            {
                Destroy(_dividorRowInstance);
            }

            if (_rows == null)
            {
                return;
            }

            var iter = _rows.GetEnumerator ();
            while (iter.MoveNext ())
            {
                Destroy (iter.Current.gameObject);
            }

            _rows.Clear ();
            _rows = null;
        }

        #region UI callbacks

        private void GlobalLeaderboardsClicked(LeaderboardType leaderboardType)
        {
            SwitchToTab(leaderboardType);
        }

		/// <summary>
		/// The matching tab raises TabSwitched whatever the flag is. The flag only decides whether
		/// that tab is set active, and every other tab is set inactive.
		/// </summary>
		public void SwitchToTab(LeaderboardType leaderboardType, bool notifyController = true)
        {
			foreach(LeaderboardsTableTab tab in _leaderboardsTabs)
			{
				if (tab.Type == leaderboardType)
				{
				    if (notifyController)
				    {
                        tab.SetActiv(true);
				    }
					TabSwitched.SafeInvoke (leaderboardType);
				}
				else
				{
					tab.SetActiv(false);
				}
			}
        }
        #endregion

        /// <summary>
        /// Resets the indexes and the followed row, so the frozen rows and scrolling stay inert
        /// until the next DisplayLeaderboardsTable call.
        /// </summary>
        public void ClearTable()
        {
            _currentLocalPlayerTableIndex = -1;
            _currentLeaderboardsTableIndexesAmount = -1;

            _bottomFrozenRowContainer.gameObject.SetActive (false);
            _topFrozenRowContainer.gameObject.SetActive (false);

            _rowToFollow = null;

            if (_rows == null)
            {
                return;
            }

            var iter = _rows.GetEnumerator ();
            while (iter.MoveNext ())
            {
                iter.Current.gameObject.SetActive (false);
            }

            _rows.Clear ();
            _rows = null;
        }

        /// <summary>
        /// Walks the sorted table in order and creates one prefab per entry. currentTableIndex
        /// counts the divider but _rows does not. For example, with 10 top rows, a divider and 4
        /// more rows, the local row after the divider gets table index 11, yet _rows holds 14 rows.
        /// </summary>
        public void DisplayLeaderboardsTable (LeaderboardsSortedData data)
        {
            _rows = new List<LeaderboardsTableRow> ();

            int currentTableIndex = 0;

            for (int rowIndex = 0; rowIndex < data.Table.Count; rowIndex++)
            {
                LeaderboardsRowData rowData = data.Table [rowIndex];

                if (rowData.IsDividerRow)
                {
                    _dividorRowInstance = InstantiateDividerRow ();
                    currentTableIndex++;
                    continue;
                }

                LeaderboardsTableRow rowObject = InstantiateLeaderboardsRow (rowData.IsLocalPlayer);
                _rows.Add (rowObject);

                rowObject.SetRowData(currentTableIndex,rowData.TakenPlace, rowData.Nickname, rowData.Arena, rowData.Points, rowData.IsLocalPlayer);

                rowObject.gameObject.SetActive (true);

                // The local player's row becomes the one that is followed, and both frozen rows
                // get its data so they match it when shown.
                if (rowData.IsLocalPlayer)
                {
                    _currentLocalPlayerTableIndex = currentTableIndex;
                    _rowToFollow = rowObject;
                    _bottomFrozenRow.SetRowData (currentTableIndex, rowData.TakenPlace, rowData.Nickname, rowData.Arena, rowData.Points, rowData.IsLocalPlayer);
                    _topFrozenRow.SetRowData(currentTableIndex, rowData.TakenPlace, rowData.Nickname, rowData.Arena, rowData.Points, rowData.IsLocalPlayer);
                }

                currentTableIndex++;
            }

            // With no player rows this is -1, which disables clicks on the frozen rows.
            _currentLeaderboardsTableIndexesAmount = _rows.Count - 1;
        }

        private GameObject InstantiateDividerRow()
        {
            GameObject divider = Instantiate(_dividerRowPrefab);
            divider.gameObject.transform.SetParent(_listItemsContentParent, false);
            return divider;
        }

        private LeaderboardsTableRow InstantiateLeaderboardsRow(bool isLocalPlayer)
        {
            // The local player's row uses its own prefab, so it can look different from the
            // others.
            GameObject prefabToInstantiate = !isLocalPlayer ? _rowPrefab : _localPlayerRowPrefab;
            GameObject rowInstance = Instantiate (prefabToInstantiate);

            // Passing false keeps the prefab's local layout instead of its world position, so the
            // row fits the content parent.
            rowInstance.gameObject.transform.SetParent (_listItemsContentParent, false);
            LeaderboardsTableRow row = rowInstance.GetComponent<LeaderboardsTableRow> ();

            return row;
        }

        protected override BaseScreenController InitializeController()
        {
            _controller = new LeaderboardsScreenController(this);
            return _controller;
        }

        /// <summary>
        /// Stops any running scroll, so the coroutine does not keep moving a list that is inactive.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive (false);
            if (_scrollCoroutine != null)
            {
                StopCoroutine (_scrollCoroutine);
            }

            IsVisible = false;
        }

        public void Show(bool isLocked)
        {
            gameObject.SetActive(true);
            IsVisible = true;
            ViewShow.SafeInvoke(true);

            // While locked, the default tab is never switched to, so no data is requested. The
            // loader is turned off, since nothing will load.
            if (isLocked)
            {
                _lockedText.gameObject.SetActive(true);
                SetLoader(false);
            }
            else
            {
                _lockedText.gameObject.SetActive(false);
                SwitchToTab(_defaultLeaderboardType);
            }
        }

        private void Update()
        {
            HandleFrozenRows ();
        }

        /// <summary>
        /// A frozen row is shown exactly while the local row lies beyond its detection point, so
        /// the player's own row is always visible somewhere on screen.
        /// </summary>
        private void HandleFrozenRows()
        {
            if (_rowToFollow == null)
            {
                return;
            }

            //Bottom handler
            bool vis = _rowToFollow.BottomPointTransform.position.y < _bottomTableDetectionPointTransform.position.y;
            _bottomFrozenRowContainer.SetActive (vis);

            //Top handler
            vis = _rowToFollow.TopPointTransform.position.y > _topTableDetectionPointTransform.position.y;
            _topFrozenRowContainer.SetActive (vis);

        }

        #region LeaderboardsTableRow click callback

        public void OnStickedRowClicked()
        {
            if (_currentLocalPlayerTableIndex < 0 || _currentLeaderboardsTableIndexesAmount < 0)
            {
                return;
            }

            ScrollPlayerRowToCenter ();
        }

        /// <summary>
        /// Chooses the direction from the row's center compared with the list center. When the two
        /// are equal, no coroutine starts.
        /// </summary>
        private void ScrollPlayerRowToCenter()
        {
            if (_rowToFollow == null)
            {
                return;
            }

            if (_scrollCoroutine != null)
            {
                StopCoroutine (_scrollCoroutine);
            }

            if (_rowToFollow.CenterPointTransform.position.y < _centerTableDetectionPointTransform.position.y)
            {
                _scrollCoroutine = StartCoroutine (ScrollToRowDown ());
            }

            if (_rowToFollow.CenterPointTransform.position.y > _centerTableDetectionPointTransform.position.y)
            {
                _scrollCoroutine = StartCoroutine (ScrollToRowUp ());
            }
        }

        /// <summary>
        /// Lowering the normalized position moves the content toward the bottom. This stops at 0 or
        /// once the row's center reaches the center point, so it can end short of center at the end
        /// of the list.
        /// </summary>
        private IEnumerator ScrollToRowDown()
        {
            while (_leaderboardsTableScrollRect.verticalNormalizedPosition > 0 && _rowToFollow.CenterPointTransform.position.y < _centerTableDetectionPointTransform.position.y)
            {
                _leaderboardsTableScrollRect.verticalNormalizedPosition -= _scrollToRowSpeed;
                yield return null;
            }
        }

        /// <summary>
        /// This mirrors ScrollToRowDown. It raises the position until it reaches 1 or until the
        /// row's center is no longer above the center point.
        /// </summary>
        private IEnumerator ScrollToRowUp()
        {
            while (_leaderboardsTableScrollRect.verticalNormalizedPosition < 1f && _rowToFollow.CenterPointTransform.position.y > _centerTableDetectionPointTransform.position.y)
            {
                _leaderboardsTableScrollRect.verticalNormalizedPosition += _scrollToRowSpeed;
                yield return null;
            }
        }

        #endregion
    }
}
