// Stand-in for TextMesh Pro's TMP_Text and TextMeshProUGUI (the package is not rebuilt): a UI graphic that
// keeps its text and colour as set; nothing is laid out or drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";

        public virtual string text { get => m_text; set => m_text = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
