// Stand-in for Unity's UnityEngine.LayerMask (the engine is not rebuilt): a 32-bit layer bit mask that converts
// to and from int.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public override string ToString() => m_Mask.ToString();
    }
}
