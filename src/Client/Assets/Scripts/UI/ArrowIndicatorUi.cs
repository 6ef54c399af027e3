/*
 * Scales an arrow child and offsets it along local Z through Setup. If no arrow Transform is
 * assigned, the whole GameObject destroys itself in Awake.
 */
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class ArrowIndicatorUi : MonoBehaviour
    {
        [SerializeField] private Transform _arrowTransform;

        private void Awake()
        {
            if (_arrowTransform == null)
            {
                Destroy(gameObject);
            }
        }

        public void Setup(Vector3 localScale, float zPositionOffset)
        {
            _arrowTransform.transform.localScale = localScale;
            // X and Y are reset to 0 on each call; only Z takes the offset.
            _arrowTransform.transform.localPosition = new Vector3(0, 0, zPositionOffset);
        }
    }
}
