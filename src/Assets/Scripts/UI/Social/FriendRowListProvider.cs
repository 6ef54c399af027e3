/*
 * Feeds the friends scroll list with pooled FriendRowElement rows, presenting friend requests
 * first and connected friends after them as one index range. Connected friends are sorted once in
 * the constructor. CreateItem takes a row from the pool shared by the prefab and binds the data at
 * that index, and DisposeItem returns the row with Recycle.
 */
using System.Linq;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Utils.ObjectPool;
using MideRel.UI.DynamicScrollList;

namespace Assets.Scripts.UI.Social
{
    public class FriendRowListProvider : IDynamicListProvider<FriendRowElement>
    {
        private readonly FriendRowElement _prefab;
        private readonly ConnectedFriendData[] _connectedFriendsData;
        private readonly FriendRequestData[] _friendRequestsData;
        private readonly ObjectPool<FriendRowElement> _rowPool;

        public FriendRowListProvider(FriendRowElement prefab, ConnectedFriendData[] connectedFriendsData, FriendRequestData[] friendRequestsData)
        {
            _prefab = prefab;
            // Sorted by Status descending, then by Rank descending, so the order follows the
            // numeric values of FriendConnectivityStatusType. Requests keep the order they were
            // given in.
            _connectedFriendsData = connectedFriendsData == null ? null : connectedFriendsData.OrderByDescending(data => data.Status).ThenByDescending(data => data.Rank).ToArray();
            _friendRequestsData = friendRequestsData;
            _rowPool = ObjectPool<FriendRowElement>.GetOrCreatePool(prefab);
        }

        private BaseFriendData this[int index]
        {
            get
            {
                // Example: with 2 requests and 3 connected friends, indices 0 and 1 are requests,
                // and index 3 becomes 1 and returns the second connected friend. Index 5 returns
                // null, which Bind logs as an error.
                if (_friendRequestsData != null)
                {
                    if (index < _friendRequestsData.Length)
                    {
                        return _friendRequestsData[index];
                    }
                    index -= _friendRequestsData.Length;
                }
                if (_connectedFriendsData != null && index < _connectedFriendsData.Length)
                {
                    return _connectedFriendsData[index];
                }
                return null;
            }
        }

        public int Count
        {
            get
            {
                // A null array counts as zero rows.
                int count = 0;
                if (_connectedFriendsData != null)
                {
                    count += _connectedFriendsData.Length;
                }
                if (_friendRequestsData != null)
                {
                    count += _friendRequestsData.Length;
                }
                return count;
            }
        }

        public float ItemHeight
        {
            // Item size comes from the prefab's background rect, so every row is laid out at the
            // prefab's size.
            get { return _prefab.RectTransform.rect.height; }
        }

        public float ItemWidth
        {
            get { return _prefab.RectTransform.rect.width; }
        }

        public FriendRowElement CreateItem(int index)
        {
            FriendRowElement item = _rowPool.Get();

            item.Bind(this[index]);
            return item;
        }

        public void DisposeItem(FriendRowElement item)
        {
            item.Recycle();
        }
    }
}
