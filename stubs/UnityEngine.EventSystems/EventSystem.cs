// Stand-in for Unity's UnityEngine.EventSystems (the engine is not rebuilt): UIBehaviour as the base of the UI
// components, EventSystem.current (the first enabled one), selection, and RaycastAll answered with plain
// math: every active raycast-target Graphic whose rect holds the pointer position and whose CanvasGroups let
// raycasts through, the latest found first.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        public static EventSystem current => s_Systems.Count > 0 ? s_Systems[0] : null;

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        protected override void OnEnable() { if (!s_Systems.Contains(this)) s_Systems.Add(this); }
        protected override void OnDisable() => s_Systems.Remove(this);

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var graphics = FindObjectsOfType<Graphic>();
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                var g = graphics[i];
                if (g.isActiveAndEnabled && g.raycastTarget && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position)
                    && Array.TrueForAll(g.GetComponentsInParent<CanvasGroup>(), group => group.blocksRaycasts))
                    raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) { }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3, None = 4 }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
