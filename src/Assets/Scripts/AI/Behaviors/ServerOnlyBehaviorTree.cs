/*
 * Behavior tree that removes itself on non-server instances, so its AI runs only on the server.
 */
using BehaviorDesigner.Runtime;

namespace Assets.Scripts.AI.Behaviors
{
    public class ServerOnlyBehaviorTree : BehaviorTree
    {
        void Awake()
        {
            if (!WelrenexNetworkManager.IsServer)
            {
                Destroy(this);
            }
        }
    }
}
