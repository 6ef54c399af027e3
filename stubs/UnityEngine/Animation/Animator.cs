// Stand-in for Unity's animation types (Animator, AnimatorStateInfo, AnimatorCullingMode, RuntimeAnimatorController,
// StateMachineBehaviour, Animation): nothing is animated. The Animator keeps its parameters by hash
// (StringToHash is a stable CRC-32 of the name); it runs no controller state machine, so it holds no
// StateMachineBehaviours and calls none. The legacy Animation has no clips and never plays.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_params = new Dictionary<int, object>();

        public static int StringToHash(string name) => (int)Crc32.Compute(Encoding.UTF8.GetBytes(name ?? ""));

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }
        public bool isInitialized => runtimeAnimatorController != null && isActiveAndEnabled;

        T Get<T>(int id) => m_params.TryGetValue(id, out var v) && v is T t ? t : default;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => m_params[id] = true;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => m_params[id] = false;
        public void SetBool(string name, bool value) => m_params[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => m_params[id] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetFloat(string name, float value) => m_params[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_params[id] = value;
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);

        public T GetBehaviour<T>() where T : StateMachineBehaviour => null;
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour => new T[0];

        public void Rebind() => m_params.Clear();
    }

    public class Animation : Behaviour
    {
        public bool isPlaying => false;
        public bool Play() => false;
        public void Stop() { }
    }
}
