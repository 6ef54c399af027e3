using System;
using Assets.Scripts.AI.Influence_Maps;

namespace AI.Behaviors
{
   /// <summary>
   /// Holds the mask switch a bot's tree flips on its influence directives (ChangeMaskState, SharedMaskState).
   /// </summary>
   public static class MaskManager
   {
      /// <summary>
      /// A mask type and whether it should be on.
      /// </summary>
      [Serializable]
      public struct MaskState
      {
         public MaskType Type;
         public bool State;
      }
   }
}
