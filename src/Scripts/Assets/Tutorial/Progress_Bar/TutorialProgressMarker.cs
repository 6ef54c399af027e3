/*
 * Switches a progress marker between its uncompleted and completed visuals by activating one of
 * two containers, starting from the inspector's default in Awake.
 */
using UnityEngine;

namespace Tutorial.Progress_Bar
{
    public class TutorialProgressMarker : MonoBehaviour
    {
        [Tooltip("Container holding marker assets for uncompleted state")]
        [SerializeField]
        private GameObject _uncompletedContainer;

        [SerializeField,Tooltip("Container holding marker assets for completed state")]
        private GameObject _completedContainer;

        [Tooltip("The default state of the marker upon creation - completed/uncompleted")]
        [SerializeField]
        private bool _defaultState;

        private bool _isCompleted;

        private void Awake()
        {
            // _isCompleted starts false, so a default of false returns early and leaves both
            // containers as set up in the scene.
            SetCompletion(_defaultState);
        }
        
        public void SetCompletion(bool isCompleted)
        {
            // Repeated calls with the same state do nothing.
            if (isCompleted == _isCompleted)
            {
                return;
            }

            _uncompletedContainer.SetActive(!isCompleted);
            _completedContainer.SetActive(isCompleted);

            _isCompleted = isCompleted;
        }
    }
}
