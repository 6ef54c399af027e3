/*
 * Plays a configured UI sound whenever the button or toggle on the same GameObject is used. Awake
 * tries Button first, then Toggle, and adds TryPlaySound as a listener on whichever it finds. If
 * neither exists, it logs a warning and removes itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Sound
{
    public class ButtonClickSound : MonoBehaviour
    {
        [SerializeField]
        private UISoundManager.UiSoundType _type;

		private void Awake()
		{
			if (TryHandleButton())
				return;

			if (TryHandleToggle())
				return;

            Debug.LogWarning(
                string.Format("Failed to find any clickable UI object on {0}.", name),
                gameObject);

		    Destroy(this);
		}

        private bool TryHandleToggle()
        {
            var toggle = GetComponent<Toggle>();
            if (toggle == null)
                return false;

            // Fires on every value change, so both checking and unchecking play the sound.
            toggle.onValueChanged.AddListener((a) => TryPlaySound());

            return true;
        }

        private bool TryHandleButton()
        {
            var button = GetComponent<Button>();
            if (button == null)
                return false;

            button.onClick.AddListener(TryPlaySound);

            return true;
        }

        private void TryPlaySound()
        {
			if (UISoundManager.instance == null)
				return;

			UISoundManager.instance.PlayUiSound(_type);
		}
    }
}
