/*
 * Mirrors a Toggle's on/off value onto two content objects, activating one and deactivating the
 * other. It also offers helpers to set the value, the interactability and the alpha of all child
 * graphics. The Toggle is fetched and its listener registered lazily on first access; Start syncs
 * the initial state, and OnDestroy removes the listener.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    //---------------------------------------------------------------------
    // control toggle on and off states
    // for displaying different content for each state
    //---------------------------------------------------------------------
    [RequireComponent(typeof(Toggle))]
    public class ToggleOnOff : MonoBehaviour
    {
        [SerializeField] private GameObject _onState;
        [SerializeField] private GameObject _offState;
        private Toggle _thisToggle;

        private Toggle ThisToggle
        {
            get
            {
                // Caching and registering together adds the listener once per cached Toggle.
                if (_thisToggle == null)
                {
                    _thisToggle = GetComponent<Toggle>();
                    _thisToggle.onValueChanged.AddListener(OnValueChanged);
                }

                return _thisToggle;
            }
        }

        /// <summary>
        /// Subclasses that override this or OnDestroy need to call the base method to keep the
        /// initial sync and the listener removal.
        /// </summary>
        protected virtual void Start()
        {
            // onValueChanged fires only on changes, so the initial isOn value must be applied
            // here.
            OnValueChanged(ThisToggle.isOn);
        }

        private void OnValueChanged(bool isOn)
        {
            SetVisualState(isOn);
        }

        public void SetToggleState(bool isOn)
        {
            // The Toggle raises onValueChanged when the value changes, and the listener then
            // updates the state objects.
            ThisToggle.isOn = isOn;
        }

        public void SetInteractable(bool isInteractable)
        {
            ThisToggle.interactable = isInteractable;
        }

        private void SetVisualState(bool isOn)
        {
            _onState.SetActive(isOn);
            _offState.SetActive(!isOn);
        }

        public void SetAlpha(float alphaValue)
        {
            // By default GetComponentsInChildren skips inactive objects, so graphics under the
            // hidden state object keep their old alpha.
            var graphics = GetComponentsInChildren<Graphic>();
            foreach (var graphic in graphics)
            {
                var color = graphic.color;
                color.a = alphaValue;
                graphic.color = color;
            }
        }

        protected virtual void OnDestroy()
        {
            // If the Toggle was never accessed, this first registers the listener and then removes
            // it.
            ThisToggle.onValueChanged.RemoveListener(OnValueChanged);
        }
    }
}
