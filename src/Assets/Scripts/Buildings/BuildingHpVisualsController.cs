/*
 * Holds an inspector-assigned array of objects representing a building's health levels and exposes
 * it read-only to other code.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class BuildingHpVisualsController : MonoBehaviour
    {
        [SerializeField] 
        [Tooltip("A set of gameobjects indicating the health amount of the building")]
        private GameObject[] _hpLevelsGameObjects;
        public GameObject[] HpLevelsGameObjects { get { return _hpLevelsGameObjects; } }
    }
}
