// Stand-in for the Unity editor's UnityEventTools: the inspector's wiring of an event to a method of a scene's or
// prefab's object, which the scene file keeps as a persistent call (the Player's scenes set them as a scene file holds them).
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => unityEvent.AddPersistent(call);
    }
}
