/*
 * Movement task that repaths toward the shared damageable's position whenever the seeker is idle
 * and a damageable is set, then always runs GoToTarget's update.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace AI.Behaviors
{
   public class GoToDamageable : GoToTarget
   {
      public Behavior_Designer.Runtime.Variables.SharedDamageable Damageable;

      public override TaskStatus OnUpdate()
      {
         TrySeekTarget();
         
         return base.OnUpdate();
      }
      
      private void TrySeekTarget()
      {
         if (Damageable == null || Damageable.Value == null || !PathSeeker.IsDone())
            return;
         
         SeekTarget(Damageable.Value.transform.position);
      }
   }
}
