// Stand-in for Unity's EventTrigger (the engine is not rebuilt): the inspector's entries, each a pointer event and the
// callback that the pointer's down or up on this object raises (a held control's press and release).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType { PointerDown = 2, PointerUp = 3 }

    public class EventTrigger : MonoBehaviour
    {
        public List<Entry> triggers = new List<Entry>();

        public void OnPointerDown(PointerEventData eventData) => Raise(EventTriggerType.PointerDown, eventData);

        public void OnPointerUp(PointerEventData eventData) => Raise(EventTriggerType.PointerUp, eventData);

        void Raise(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in triggers.ToArray())
                if (entry.eventID == id) entry.callback.Invoke(eventData);
        }

        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }
    }
}
