// Stand-in for Unity's UnityEngine.RectTransform and RectTransformUtility (the engine is not rebuilt): anchors,
// pivot and sizeDelta kept as set; rect and anchoredPosition computed from them, the parent's rect and the
// Transform's localPosition, as the UI layout does. Screen points are taken as world x/y (an overlay canvas).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin { get => m_AnchorMin; set => Keep(() => m_AnchorMin = value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => Keep(() => m_AnchorMax = value); }
        public Vector2 pivot { get => m_Pivot; set => Keep(() => m_Pivot = value); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => Keep(() => m_SizeDelta = value); }

        // The pivot's position relative to the anchor reference point (the anchors' box lerped by the pivot).
        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference();
            set { var r = AnchorReference(); localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }

        public Rect rect
        {
            get
            {
                var size = parent is RectTransform p ? p.rect.size * (m_AnchorMax - m_AnchorMin) + m_SizeDelta
                    : gameObject != null && gameObject.GetComponent<Canvas>() != null ? new Vector2(Screen.width, Screen.height) // a root canvas covers the screen
                    : m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorReference()
        {
            if (!(parent is RectTransform p)) return Vector2.zero;
            var pr = p.rect;
            return new Vector2(pr.x + pr.width * Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                               pr.y + pr.height * Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
        }

        // Like Unity, changing anchors, pivot or size keeps this and every child's anchoredPosition.
        void Keep(Action change)
        {
            var kept = new List<(RectTransform, Vector2)>();
            Collect(this, kept);
            change();
            foreach (var (t, pos) in kept) t.anchoredPosition = pos;
        }

        static void Collect(RectTransform t, List<(RectTransform, Vector2)> kept)
        {
            kept.Add((t, t.anchoredPosition));
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i) is RectTransform c) Collect(c, kept);
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            if (rect == null) return false;
            var local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            var r = rect.rect;
            return local.x >= r.x && local.x <= r.x + r.width && local.y >= r.y && local.y <= r.y + r.height;
        }
    }
}
