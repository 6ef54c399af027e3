/*
 * Holds tutorial data: constant texts for the training monster's name and the PlaySoldier narrator
 * messages, plus settable ability metadata and a target chest index that the constructor starts at
 * 0.
 */
#region Imports


using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Utils;

using RSG;

using UnityEngine;

#endregion
namespace Assets.Scripts.Tutorial
{
    public class TutorialDataManager
    {
        public const string TRAINING_MONSTER_NAME = "Training Monster";

        public TutorialDataManager()
        {
            TargetTutorialChestIndex = 0;
        }
        
        public const string PLAY_SOLDIER_FIRST_NARRATOR_MESSAGE = "Welcome to Monster Blasters";
        public const string PLAY_SOLDIER_SECOND_NARRATOR_MESSAGE = "Let's complete some training exercises first!";
        /// <summary>
        /// The {0} is a string.Format placeholder, so this message needs one argument filled in
        /// before it is shown.
        /// </summary>
        public const string PLAY_SOLDIER_THIRD_NARRATOR_MESSAGE = "Congratulations! You successfully killed the {0} and completed the first tutorial phase!";

        #region Properties

        public DynamicAbilityMetadata UpgradeableAbilityMetadata { get; set; }

        public int TargetTutorialChestIndex { get; set; }

        public DynamicAbilityMetadata AvailableEpicAbilityMetadata { get; set; }

        #endregion
    }
}
