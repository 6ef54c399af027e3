/*
 * Logs the State value, reports it as resolved to the TutorialAI on the same object, then
 * succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class TriggerTutorialStateEnd : Action
    {
        public SharedInt State;
        public override TaskStatus OnUpdate()
        {
            Debug.Log("Tutorial ended in state " + State.Value);
            GetComponent<TutorialAI>().TriggerStateResolved(State.Value);
            return TaskStatus.Success;
        }
    }
}
