/*
 * Turns a drag over this UI element into a single SwipeEventArgs when the drag ends, and reports
 * clicks that happen outside a drag. OnDrag, OnBeginDrag and OnEndDrag share the two drag flags
 * and the start position. HandleDrag measures the drag against the screen size captured in Awake.
 */
using System;
using Assets.Scripts.UI.RoundEnd.New;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.ScoreScreen
{
    public class UiSwipeDetector : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler
    {
        #region Events

        public event Action<SwipeEventArgs> Swipe;
        public event Action PointerClick;

        #endregion

        #region Privates

        private bool _isDragStarted;
        private bool _isDragging;

        private Vector2 _beginDragPosition;
        private Vector2 _endDragPosition;

        private Vector2 _rightVector = Vector2.right;
        private Vector2 _upVector = Vector2.up;
        private Vector2 _screenSize;

        #endregion

        private void Awake()
        {
            // Captured once, so later resolution changes don't affect the force calculation.
            _screenSize = new Vector2(Screen.width, Screen.height);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_isDragStarted || _isDragging)
            {
                return;
            }
            PointerClick.SafeInvoke();
        }

        public void OnDrag(PointerEventData eventData)
        {
            // If no begin-drag arrived, the first drag event records the start position instead.
            if (!_isDragStarted)
            {
                OnBeginDrag(eventData);
            }
            _isDragging = true;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _isDragStarted = true;
            _beginDragPosition = eventData.position;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // An end-drag without a recorded start is ignored, and no swipe is raised for it.
            if (!_isDragStarted)
            {
                return;
            }
            _endDragPosition = eventData.position;
            HandleDrag(_beginDragPosition, _endDragPosition);

            _isDragStarted = false;
            _isDragging = false;
        }

        private void HandleDrag(Vector2 beginDragPosition, Vector2 endDragPosition)
        {
            var positionVector = endDragPosition - beginDragPosition;

            // Dot products of unit vectors give cosines. A drag of (300, 40) on a 1920×1080 screen
            // yields horizontal 0.991 and force 302.6/1920 ≈ 0.158, which is LeftToRight. Its
            // vertical cosine is 0.132, so vertical is None. A zero-length drag normalises to
            // zero, giving no direction on either axis.
            var horizontalAngle = Vector2.Dot(_rightVector.normalized, positionVector.normalized);
            var horizontalForce = positionVector.magnitude / _screenSize.x;

            var verticalAngle = Vector2.Dot(_upVector.normalized, positionVector.normalized);
            var verticalForce = positionVector.magnitude / _screenSize.y;

            var swipeEventArgs = new SwipeEventArgs(horizontalAngle, horizontalForce, verticalAngle, verticalForce);
            Swipe.SafeInvoke(swipeEventArgs);
        }
    }
}
