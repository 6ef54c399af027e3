using UnityEngine;

namespace MideRel.UI.DynamicScrollList
{
    // A row that a dynamic scroll list places and recycles.
    public interface IDynamicListItem
    {
        RectTransform RectTransform { get; }
    }
}
