using Types;
using Game.Data;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
#if UNITY_EDITOR
    using UnityEditor;
#endif

    public class SegmentData : ScriptableObject
    {
        public GameModeType GameModeType;
        public bool ShouldGenerateGraph;
        public BlockData BlockData;
        public BaseGameObjectiveData MonsterObjectiveData;
        public BaseGameObjectiveData ArmyObjectiveData;
    }
}
