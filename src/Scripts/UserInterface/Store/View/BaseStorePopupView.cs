/*
 * Base for store popups, owning the background button and the confirm and close callbacks that
 * subclasses fill in before calling Show. Background clicks, the close button and the confirm
 * button each hide the popup and its background first, then invoke the matching callback. Each is
 * ignored while IsInputEnabled is false.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Assets.Scripts.Utils;
using Types;

namespace Cobra.Scripts.UI.Store
{
	/// <summary>
	/// Base store popup view class.
	/// </summary>
	public class BaseStorePopupView : MonoBehaviour 
	{
		[Tooltip ("Popup title text")]
		[SerializeField]
		protected TextMeshProUGUI _popupTitleText;

		[Tooltip ("Background's button component")]
		[SerializeField]
		protected Button _backgroundButton;

        protected Action _confirmCallback;
        protected Action _closeCallback;

        protected bool IsInputEnabled { get; set; }

        /// <summary>
        /// Subclasses that override Awake must call this one, or IsInputEnabled stays false and the
        /// background button has no listener.
        /// </summary>
        protected virtual void Awake()
        {
            IsInputEnabled = true;
            _backgroundButton.onClick.AddListener(OnBackgroundClicked);
        }
        
        protected void Show()
        {
            _backgroundButton.gameObject.SetActive(true);
            gameObject.SetActive(true);
        }
        
        public virtual void OnBackgroundClicked()
        {
            if (!IsInputEnabled)
            {
                return;
            }

            // A background click on an already inactive popup is dropped, so the close callback
            // isn't raised again.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            Hide();
            _closeCallback.SafeInvoke();
        }

        public virtual void OnPopupCloseButtonClick()
        {
            if (!IsInputEnabled)
            {
                return;
            }

            Hide();
            _closeCallback.SafeInvoke();
        }

        protected virtual void Hide()
        {
            _backgroundButton.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

        public virtual void Close()
        {
            Hide();   
        }

        public virtual void OnConfirmButtonClicked()
        {
            if(!IsInputEnabled)
            {
                return;
            }

            // Goes through the virtual Close, so a subclass override runs before the confirm
            // callback.
            Close();
            _confirmCallback.SafeInvoke();
        }
	}
}
