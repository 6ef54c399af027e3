using System.Collections.Generic;
using UnityEngine;

namespace MideRel.UI.DynamicScrollList
{
    // A vertical list that holds only the rows in view: rows are asked from the provider as they scroll into the
    // viewport (this object's rect) and given back as they leave it. The content rect is what the scroll view moves.
    public abstract class BaseDynamicScrollList<T> : MonoBehaviour where T : Component, IDynamicListItem
    {
        #region Serialized Fields

        [SerializeField] private RectTransform _content;

        #endregion

        #region Private Fields

        private readonly Dictionary<int, T> _visibleItems = new Dictionary<int, T>();
        private readonly List<int> _indicesToDispose = new List<int>();
        private IDynamicListProvider<T> _provider;

        #endregion

        #region Properties

        // How far the list is scrolled: 0 with the first row at the top, 1 with the last row at the bottom.
        public float Position01
        {
            get
            {
                float scrollRange = ContentHeight - ViewportHeight;
                return scrollRange <= 0f ? 0f : Mathf.Clamp01(ScrollOffset / scrollRange);
            }
        }

        private RectTransform Content
        {
            get { return _content != null ? _content : (RectTransform)transform; }
        }

        private float ViewportHeight
        {
            get
            {
                var viewport = transform as RectTransform;
                return viewport != null ? viewport.rect.height : 0f;
            }
        }

        private float ContentHeight
        {
            get { return _provider == null ? 0f : _provider.Count * _provider.ItemHeight; }
        }

        private float ScrollOffset
        {
            get { return _content != null ? Mathf.Max(0f, _content.anchoredPosition.y) : 0f; }
        }

        #endregion

        #region Public Methods

        public void Setup(IDynamicListProvider<T> provider)
        {
            Clear();
            _provider = provider;

            if (_content != null && _provider != null)
            {
                _content.sizeDelta = new Vector2(_content.sizeDelta.x, ContentHeight);
                _content.anchoredPosition = new Vector2(_content.anchoredPosition.x, 0f);
            }

            Refresh();
        }

        #endregion

        #region Unity Callbacks

        protected virtual void LateUpdate()
        {
            Refresh();
        }

        protected virtual void OnDestroy()
        {
            Clear();
        }

        #endregion

        #region Private Methods

        private void Refresh()
        {
            if (_provider == null || _provider.Count == 0 || _provider.ItemHeight <= 0f)
            {
                return;
            }

            int firstVisible = Mathf.Max(0, Mathf.FloorToInt(ScrollOffset / _provider.ItemHeight));
            int visibleCount = Mathf.CeilToInt(ViewportHeight / _provider.ItemHeight) + 1;
            int lastVisible = Mathf.Min(_provider.Count - 1, firstVisible + visibleCount - 1);

            _indicesToDispose.Clear();
            foreach (int index in _visibleItems.Keys)
            {
                if (index < firstVisible || index > lastVisible)
                {
                    _indicesToDispose.Add(index);
                }
            }

            foreach (int index in _indicesToDispose)
            {
                DisposeItem(index);
            }

            for (int index = firstVisible; index <= lastVisible; index++)
            {
                if (!_visibleItems.ContainsKey(index))
                {
                    PlaceItem(index, _provider.CreateItem(index));
                }
            }
        }

        private void PlaceItem(int index, T item)
        {
            if (item == null)
            {
                return;
            }

            _visibleItems[index] = item;
            item.transform.SetParent(Content, false);
            item.gameObject.SetActive(true);

            Vector2 itemPosition = new Vector2(0f, -index * _provider.ItemHeight);
            RectTransform itemRect = item.transform as RectTransform ?? item.RectTransform;
            if (itemRect != null)
            {
                itemRect.anchoredPosition = itemPosition;
            }
            else
            {
                item.transform.localPosition = itemPosition;
            }
        }

        private void DisposeItem(int index)
        {
            T item = _visibleItems[index];
            _visibleItems.Remove(index);
            if (item != null && _provider != null)
            {
                _provider.DisposeItem(item);
            }
        }

        private void Clear()
        {
            foreach (int index in new List<int>(_visibleItems.Keys))
            {
                DisposeItem(index);
            }
        }

        #endregion
    }
}
