/*
 * Creates tutorial indicators and tracks the live ones so they can all be removed at once. World
 * indicators are parented to this manager and set to follow a target transform. Defend icons are
 * placed in the game UI's unit canvas container and follow a target. Each created indicator
 * reports its own destruction through its Destroyed event, which drops it from the matching list.
 * DestroyAllIndicators unsubscribes and destroys every tracked indicator, then clears both lists.
 */
using System.Collections.Generic;
using Assets.Scripts.Managers;
using UnityEngine;

namespace Tutorial.Indicators
{
    public class TutorialIndicatorManager : MonoSingleton<TutorialIndicatorManager>
    {
        [Tooltip("The tutorial world indicator prefab")]
        [SerializeField] private TutorialWorldIndiactor _worldIndicatorPrefab;
        [Tooltip("The tutorial defend icon prefab")]
        [SerializeField] private CanvasFollowWorldObject _defendFollowWorldObject;

        /// <summary>
        /// Holds only the indicators created by this manager; entries leave through their Destroyed
        /// event or through DestroyAllIndicators.
        /// </summary>
        private readonly List<TutorialWorldIndiactor> _activeTutorialWorldIndicators = new List<TutorialWorldIndiactor>();
        private readonly List<CanvasFollowWorldObject> _activeFollowWorldObjectsIndicators = new List<CanvasFollowWorldObject>();
        
        protected override void InternalInit()
        {
        }

        protected override void InternalOnDestroy()
        {
        }

        public TutorialWorldIndiactor CreateWorldIndicator(Transform target, float size = 1f)
        {
            TutorialWorldIndiactor newWorldTutorialIndicator = Instantiate(_worldIndicatorPrefab, this.transform);
            // Setup multiplies the prefab's existing local scale by size, so 2 doubles it and the
            // default of 1 leaves it unchanged.
            newWorldTutorialIndicator.Setup(target, size);
            newWorldTutorialIndicator.Destroyed += RemoveWorldIndicator;
            _activeTutorialWorldIndicators.Add(newWorldTutorialIndicator);

            return newWorldTutorialIndicator;
        }

        private void RemoveWorldIndicator(TutorialWorldIndiactor worldIndicator)
        {
            _activeTutorialWorldIndicators.Remove(worldIndicator);
        }
        
        public CanvasFollowWorldObject CreateDefendIconIndicator(Transform target)
        {
            // Parented to the game UI's unit canvas container, unlike world indicators, which go
            // under this manager.
            CanvasFollowWorldObject defendIconIndicator =
                Instantiate(_defendFollowWorldObject, MonoSingleton<GameUIManager>.instance.UnitCanvasContainer);
            
            defendIconIndicator.Follow(target, default(Vector3));
            defendIconIndicator.Destroyed += OnDefendIconDestroyed;
            _activeFollowWorldObjectsIndicators.Add(defendIconIndicator);

            return defendIconIndicator;
        }

        private void OnDefendIconDestroyed(CanvasFollowWorldObject defendIcon)
        {
            _activeFollowWorldObjectsIndicators.Remove(defendIcon);
        }
        
        public void DestroyAllIndicators()
        {
            for (int i = 0, count = _activeTutorialWorldIndicators.Count; i < count; i++)
            {
                TutorialWorldIndiactor indiactor = _activeTutorialWorldIndicators[i];

                // Entries whose Unity object has already been destroyed compare equal to null and
                // are skipped.
                if (indiactor == null)
                {
                    continue;
                }

                // Unsubscribing before Destroy stops the later OnDestroy callback from removing
                // items from this list while it is being walked; the list is cleared in one step
                // after both loops.
                indiactor.Destroyed -= RemoveWorldIndicator;
                Destroy(indiactor.gameObject);
            }

            for (int i = 0, count = _activeFollowWorldObjectsIndicators.Count; i < count; i++)
            {
                CanvasFollowWorldObject indiactor = _activeFollowWorldObjectsIndicators[i];

                if (indiactor == null)
                {
                    continue;
                }

                indiactor.Destroyed -= OnDefendIconDestroyed;
                Destroy(indiactor.gameObject);
            }

            _activeTutorialWorldIndicators.Clear();
            _activeFollowWorldObjectsIndicators.Clear();
        }
    }
}
