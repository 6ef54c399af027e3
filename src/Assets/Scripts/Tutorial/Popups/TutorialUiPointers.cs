/*
 * Drives one on-screen hand pointer that tutorial steps aim at UI elements. Pointable elements
 * register under a position-type key. ActivateUiPointer either looks one up or takes a
 * RectTransform directly, reparents the pointer container under it, and fires an animator trigger
 * once the container's activation promise resolves, first raising the pointer canvas one sorting
 * order above its new parent. ActivateUiFollowPointer keeps the container under its home parent,
 * and LateUpdate moves it each frame to the target's screen position. StopHandpointerAnimation
 * hides the canvas, returns the container home and clears the follow target; the trigger table is
 * built only in InternalInit.
 */
using System.Collections.Generic;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.Tutorial.Popups
{
    public class TutorialUiPointers : MonoSingleton<TutorialUiPointers>
    {
        [Tooltip("The rect transform of the pointer container")]
        [SerializeField]
        private RectTransform _handpointerContainer;

        [Tooltip("The rect transform of the actual pointer")]
        [SerializeField]
        private RectTransform _handpointer;

        [Tooltip("The animator of component of the pointer")]
        [SerializeField]
        private Animator _handpointerAnimator;

        [SerializeField]
        [Tooltip("The handpointer canvas")]
        private Canvas _handpointerCanvas;
        
        [Tooltip("The pointer container")]
        [SerializeField]
        private RectTransform _container;

        /// <summary>
        /// Follow target for LateUpdate; it is non-null only between ActivateUiFollowPointer and
        /// the next activation or stop, each of which resets it.
        /// </summary>
        private Transform _targetTransform;

        /// <summary>
        /// Maps each animation type to an animator parameter hash and is filled in InternalInit;
        /// looking up a type that is not in it throws KeyNotFoundException.
        /// </summary>
        private IDictionary<HandpointerAnimationType, int> _triggerHashByAnimationType;

        /// <summary>
        /// Registry of pointable UI elements keyed by position type, holding at most one element
        /// per key; filled by RegisterTutorialUiPointable and emptied on destroy.
        /// </summary>
        private readonly IDictionary<HandpointerPositionType, TutorialUiPointable> _tutorialUiPointables = new Dictionary<HandpointerPositionType, TutorialUiPointable>();

        public void ActivateUiPointer(HandpointerPositionType position, HandpointerAnimationType animationType = HandpointerAnimationType.Click)
        {
            _handpointerCanvas.enabled = true;
            // Clearing the follow target stops LateUpdate from dragging the container away from
            // the element it is about to be parented to.
            _targetTransform = null;

            TutorialUiPointable tutorialUiPointable;
            // An unregistered position logs a warning and returns without moving the pointer or
            // firing a trigger.
            if (!_tutorialUiPointables.TryGetValue(position, out tutorialUiPointable))
            {
                Debug.LogWarningFormat("Unable to ActivateUiPointer for {0} because it doesn't exist", position);
                return;
            }

            PlayHandpointerAnimationInternal(tutorialUiPointable, animationType);
        }

        public void ActivateUiPointer(RectTransform rectTransform, HandpointerAnimationType animationType = HandpointerAnimationType.Click, Vector2 offset = default(Vector2))
        {
            // Guards against the serialized references or the trigger table being missing, for
            // example when called before InternalInit or after the referenced objects are
            // destroyed; it logs their values and does nothing else.
            if (_handpointerCanvas == null
                || _handpointerContainer == null
                || _triggerHashByAnimationType == null
                || _handpointer == null)
            {
                Debug.LogErrorFormat("COBRA-4925 triggered! Gameobject: {0} _handpointerCanvas: {1} _handpointerContainer: {2} _triggerHashByAnimationType: {3} _handpointer: {4}", name, _handpointerCanvas, _handpointerContainer, _triggerHashByAnimationType, _handpointer);
                return;
            }

            _handpointerCanvas.enabled = true;
            _targetTransform = null;
            // Passing false keeps the container's local layout values, so the anchored position
            // set below is measured from the target rather than the old parent.
            _handpointerContainer.SetParent(rectTransform, false);
            var trigger = _triggerHashByAnimationType[animationType];
            // The offset moves the inner pointer, not the container, so the container itself stays
            // anchored at the target's origin.
            _handpointer.localPosition = offset;
            _handpointer.localRotation = Quaternion.identity;
            _handpointerContainer.anchoredPosition = Vector2.zero;

            // The trigger fires only after the activation promise resolves, and the sorting order
            // is read at that point because it depends on the new parent's canvas.
            _handpointerContainer.gameObject.WaitForGameObjectActive()
                                 .Done(() =>
                                       {
                                           UpdateHandpointerSortingOrder();
                                           _handpointerAnimator.TrySetTrigger(trigger);
                                       });
        }

        public void ActivateUiFollowPointer(Transform targetTransform, HandpointerAnimationType animationType = HandpointerAnimationType.Click)
        {
            _handpointerCanvas.enabled = true;
            // The follow pointer stays under the home container; its position comes from
            // LateUpdate, not from a parent.
            _handpointerContainer.SetParent(_container, false);
            _handpointer.localPosition = Vector2.zero;
            _handpointer.localRotation = Quaternion.identity;
            _targetTransform = targetTransform;
            // Passing null skips the reparenting branch, so only the trigger and the zero anchored
            // position are applied.
            PlayHandpointerAnimationInternal(null, animationType);
        }

        public void StopHandpointerAnimation()
        {
            _handpointerCanvas.enabled = false;
            // Moving the container back to its home parent detaches it from the last targeted
            // element, so it no longer moves or is destroyed with that element.
            _handpointerContainer.SetParent(_container, false);
            _handpointer.localRotation = Quaternion.identity;
            _targetTransform = null;
            // The stop trigger fires directly, without waiting on the activation promise as the
            // start triggers do.
            _handpointerAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.StopHandpointerClick]);
        }

        private void UpdateHandpointerSortingOrder()
        {
            // The pointer canvas draws one order above the canvas the container now sits under;
            // for example, a parent order of 10 gives the pointer canvas 11.
            int parentCanvasSortingOrder = _handpointerContainer.GetParentCanvasSortingOrder();
            _handpointerCanvas.sortingOrder = parentCanvasSortingOrder + 1;
        }

        /// <summary>
        /// Shared by the position-based and follow activations. A non-null pointable supplies the
        /// parent, the pointer offset and a Z rotation in degrees from its serialized values.
        /// </summary>
        private void PlayHandpointerAnimationInternal(TutorialUiPointable tutorialUiPointable, HandpointerAnimationType animationType = HandpointerAnimationType.Click)
        {
            if (tutorialUiPointable != null)
            {
                _handpointerContainer.SetParent(tutorialUiPointable.RectTransform, false);
                _handpointer.localPosition = tutorialUiPointable.HandpointerPositionOffset;
                _handpointer.localRotation = Quaternion.Euler(0, 0, tutorialUiPointable.HandpointerRotation);
            }

            var trigger = _triggerHashByAnimationType[animationType];
            _handpointerContainer.anchoredPosition = Vector2.zero;

            _handpointerContainer.gameObject.WaitForGameObjectActive()
                                 .Done(() =>
                                       {
                                           UpdateHandpointerSortingOrder();
                                           _handpointerAnimator.TrySetTrigger(trigger);
                                       });
        }

        private void LateUpdate()
        {
            // There is nothing to follow unless ActivateUiFollowPointer set a target.
            if (_targetTransform == null)
            {
                return;
            }

            // Runs in LateUpdate, so the target's movement for this frame has already been applied
            // before the pointer copies it.
            _handpointerContainer.position = GetFollowPosition();
        }

        private Vector3 GetFollowPosition()
        {
            var worldToScreenPointPosition = _targetTransform.position;
            // Converts the target's world position to screen pixels through the main camera; the
            // returned z is the distance from the camera, and it is also written into the
            // container's position.
            var convertedPosition = Camera.main.WorldToScreenPoint(worldToScreenPointPosition);
            return convertedPosition;
        }

        protected override void InternalInit()
        {
            // Only these four animation types can be played, and each maps to a precomputed
            // animator parameter hash.
            _triggerHashByAnimationType = new Dictionary<HandpointerAnimationType, int>
                                          {
                                              {HandpointerAnimationType.Click, AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.HandpointerClick]},
                                              {HandpointerAnimationType.SwipeLeft, AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.HandpointerSwipeLeft]},
                                              {HandpointerAnimationType.SwipeRight, AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.HandpointerSwipeRight]},
                                              {HandpointerAnimationType.ClickAndHold, AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.HandpointerClickAndHold]},
                                          };
        }

        protected override void InternalOnDestroy()
        {
            // Drops all registered pointables so this singleton holds no references to them after
            // it is gone.
            _tutorialUiPointables.Clear();
        }

        public void RegisterTutorialUiPointable(TutorialUiPointable tutorialUiPointable)
        {
            // A second pointable with the same position type is rejected with an error, and the
            // first registration stays until it is removed.
            if (_tutorialUiPointables.ContainsKey(tutorialUiPointable.HandpointerPositionType))
            {
                Debug.LogErrorFormat("Attempted to register {0} ({1}), already registered for {2}.", tutorialUiPointable.HandpointerPositionType, 
                                     tutorialUiPointable, _tutorialUiPointables[tutorialUiPointable.HandpointerPositionType]);
                return;
            }

            _tutorialUiPointables.Add(tutorialUiPointable.HandpointerPositionType, tutorialUiPointable);
        }

        public void RemoveTutorialUiPointable(TutorialUiPointable tutorialUiPointable)
        {
            // Removal is by key, so whichever pointable holds this position type is removed, even
            // if it is a different instance from the one passed.
            _tutorialUiPointables.Remove(tutorialUiPointable.HandpointerPositionType);
        }
    }
}
