using UnityEngine;
using UnityEngine.UI;

namespace Cobra.Scripts.Dna.Views
{
    // One ball of a DNA pair, grey until its pair is colored.
    public class DnaBallView : MonoBehaviour
    {
        [SerializeField]
        private Image _image;

        [SerializeField]
        private Color _coloredColor = Color.white;

        [SerializeField]
        private Color _uncoloredColor = new Color(0.5f, 0.5f, 0.5f, 1f);

        public void SetColored(bool isColored)
        {
            _image.color = isColored ? _coloredColor : _uncoloredColor;
        }
    }
}
