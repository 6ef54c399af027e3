// Stand-in for Unity's UnityEngine Canvas, CanvasGroup, CanvasRenderer, TextGenerator and TextGenerationSettings
// (the engine is not rebuilt): the components keep what is set; nothing is drawn, so there is no canvas
// update to force and no font to measure text with (a preferred width is zero).
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] int m_SortingOrder;

        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;

        public float alpha { get => m_Alpha; set => m_Alpha = value; }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
    }

    public sealed class CanvasRenderer : Component { }

    public struct TextGenerationSettings
    {
        public Vector2 generationExtents;
    }

    public sealed class TextGenerator
    {
        public float GetPreferredWidth(string str, TextGenerationSettings settings) => 0f;
    }
}
