// Stand-in for Unity's UnityEngine.UI ScrollRect, CanvasScaler, LayoutElement, VerticalLayoutGroup,
// ContentSizeFitter and LayoutRebuilder (the engine is not rebuilt): values kept as set; a vertical layout
// stacks its active children from the top by their rect heights, a size fitter takes that stack's height,
// and a rebuild runs both over a subtree, deepest first; a vertical layout also runs at the end of each frame, as
// the canvas's layout pass does. A scroll rect's vertical position moves its content.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;
        float m_VerticalNormalizedPosition = 1f;

        public RectTransform content { get => m_Content; set => m_Content = value; }

        // Moves the content (a child of this viewport, both top-aligned): its top at the viewport's top at 1, its bottom
        // at the viewport's bottom at 0.
        public float verticalNormalizedPosition
        {
            get => m_VerticalNormalizedPosition;
            set
            {
                m_VerticalNormalizedPosition = value;
                if (m_Content == null || !(transform is RectTransform viewport)) return;
                var p = m_Content.localPosition;
                m_Content.localPosition = new Vector3(p.x, (1f - value) * Mathf.Max(0f, m_Content.rect.height - viewport.rect.height), p.z);
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] float m_MinHeight = -1f;

        public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal float StackHeight { get; private set; }

        // The canvas's layout pass at the end of each frame (a content size fitter on the object fits it first).
        void LateUpdate()
        {
            var fitter = GetComponent<ContentSizeFitter>();
            if (fitter != null) fitter.SetLayoutVertical();
            else SetLayoutVertical();
        }

        public void SetLayoutVertical()
        {
            var rt = (RectTransform)transform;
            float top = rt.rect.y + rt.rect.height, used = 0f;
            for (int i = 0; i < rt.childCount; i++)
            {
                if (!(rt.GetChild(i) is RectTransform c) || !c.gameObject.activeSelf) continue;
                float h = c.rect.height;
                var p = c.localPosition;
                c.localPosition = new Vector3(p.x, top - used - (1f - c.pivot.y) * h, p.z);
                used += h;
            }
            StackHeight = used;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public void SetLayoutVertical()
        {
            var group = GetComponent<VerticalLayoutGroup>();
            if (group == null) return;
            group.SetLayoutVertical();
            var rt = (RectTransform)transform;
            var size = rt.sizeDelta;
            rt.sizeDelta = new Vector2(size.x, group.StackHeight - (rt.rect.height - size.y));
            group.SetLayoutVertical();
        }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            var behaviours = layoutRoot.GetComponentsInChildren<UIBehaviour>();
            for (int i = behaviours.Length - 1; i >= 0; i--)
            {
                if (behaviours[i] is ContentSizeFitter fitter) fitter.SetLayoutVertical();
                else if (behaviours[i] is VerticalLayoutGroup group && group.GetComponent<ContentSizeFitter>() == null) group.SetLayoutVertical();
            }
        }
    }
}
