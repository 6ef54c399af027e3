/*
 * Scroll list of friend rows, using BaseDynamicScrollList's behaviour unchanged.
 */
using Assets.Scripts.Utils.ObjectPool;
using MideRel.UI.DynamicScrollList;
using UnityEngine;

namespace Assets.Scripts.UI.Social
{
    public class FriendsDynamicScrollList : BaseDynamicScrollList<FriendRowElement>
    {

    }
}
