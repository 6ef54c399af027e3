/*
 * Holds the serialized list of networked game states; when the component is reset in the editor,
 * the list is filled from this object and its children.
 */
using Assets.Scripts.StateMachine.Base;
using UnityEngine;
namespace Assets.Scripts.StateMachine
{
    public class StatesHolder : MonoBehaviour
    {
        public BaseNetworkedGameState[] States => _states;

        [SerializeField] private BaseNetworkedGameState[] _states;

        private void Reset()
        {
            _states = GetComponentsInChildren<BaseNetworkedGameState>();
        }
    }
}
