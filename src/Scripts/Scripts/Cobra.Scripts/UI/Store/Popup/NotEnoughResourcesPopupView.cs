/*
 * Shows a store popup with the given title and content text, keeping the confirm callback and
 * optional close callback in inherited fields before calling the parameterless Show.
 */
using System;
using TMPro;
using UnityEngine;

namespace Cobra.Scripts.UI.Store
{
    public class NotEnoughResourcePopupView : BaseStorePopupView
    {
        [Tooltip("Content text"), SerializeField]
        private TextMeshProUGUI _popupContentText;

        public void Show(string title, string content, Action confirmCallback, Action closeCallback = null)
        {
            _popupTitleText.text = title;
            _popupContentText.text = content;
            _confirmCallback = confirmCallback;
            _closeCallback = closeCallback;
            Show();
        }
    }
}
