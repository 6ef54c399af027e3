using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    //---------------------------------------------------------------------
    // sometimes game uses default unity UI Text (GameDialog)
    // but in other places we moved already to TextMeshPro
    // so if as part of reusable code need to handle
    // update of UI element of unknown type we can use this adapter
    // which will abstract instantiation and update of such component type
    //---------------------------------------------------------------------
    public class TextAdapter : MonoBehaviour
    {
        private TextMeshProUGUI _textMeshProText;
        private Text _unityText;
        private bool _isInit;

        /// <summary>
        /// The properties initialise lazily, so they work even when called before this component's
        /// Awake.
        /// </summary>
        public RectTransform rectTransform
        {
            get
            {
                TryInit();
                if (_textMeshProText != null)
                {
                    return _textMeshProText.rectTransform;
                }

                return _unityText.rectTransform;
            }
        }

        public string text
        {
            get
            {
                TryInit();
                if (_textMeshProText != null)
                {
                    return _textMeshProText.text;
                }

                return _unityText.text;
            }
            set
            {
                TryInit();
                if (_textMeshProText != null)
                {
                    _textMeshProText.text = value;
                }
                else
                {
                    _unityText.text = value;
                }
            }
        }
        
        /// <summary>
        /// Holds whichever component was found, as their shared base type.
        /// </summary>
        public MaskableGraphic BaseText { get; private set; }

        private void Awake()
        {
            TryInit();
        }

        private void TryInit()
        {
            if (_isInit)
            {
                return;
            }

            // TextMeshPro takes precedence when both components are present.
            _textMeshProText = GetComponent<TextMeshProUGUI>();
            if (_textMeshProText != null)
            {
                BaseText = _textMeshProText;
                return;
            }
            
            _unityText = GetComponent<Text>();
            if (_textMeshProText == null && _unityText == null)
            {
                // Fails fast if the object carries neither text component.
                throw new Exception(String.Format("TextAdapter on gameobject '{0}' with no text component.", name));
            }

            BaseText = _unityText;
            _isInit = true;
        }
    }
}
