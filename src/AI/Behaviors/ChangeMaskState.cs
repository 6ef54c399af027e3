/*
 * Behavior-tree action that, on each update, passes every entry of the shared MaskStates array to
 * the InfluenceMapDirectives component cached in OnAwake, switching each mask type's activation.
 */
using Assets.Scripts.AI.Behaviors;
using BehaviorDesigner.Runtime.Tasks;

namespace AI.Behaviors
{
   public class ChangeMaskState : BehaviorDesigner.Runtime.Tasks.Action
   {
      public SharedMaskStateArray MaskStates;
      public BehaviorDesigner.Runtime.SharedBool ContinueRunningOnSuccess;
      
      
      private InfluenceMapDirectives _directives;

      public override void OnAwake()
      {
         _directives = GetComponent<InfluenceMapDirectives>();
      }

      public override TaskStatus OnUpdate()
      {
         for (int i = 0; i < MaskStates.Value.Length; i++)
         {
            _directives.SwitchActivation(MaskStates.Value[i].Type, MaskStates.Value[i].State);
         }
         
         // Returning Running keeps the task active so the masks are reapplied every tick;
         // otherwise it completes after one pass.
         return ContinueRunningOnSuccess.Value ? TaskStatus.Running : TaskStatus.Success;
      }
   }
}
