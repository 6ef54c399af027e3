// Stand-in for Unity's UnityEngine.ScriptableObject and ISerializationCallbackReceiver (the engine is not
// rebuilt): CreateInstance builds the object and sends Awake/OnEnable like the engine does.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            EngineLoop.s_scriptables.Add(so);
            Lifecycle.Send(so, Lifecycle.Msg.Awake);
            Lifecycle.Send(so, Lifecycle.Msg.OnEnable);
            return so;
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
