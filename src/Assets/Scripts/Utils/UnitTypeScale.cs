/*
 * Serializable pairing of a unit type with a float scale.
 */
using System;
using Assets.Scripts.Units;

namespace Assets.Scripts.Utils
{
    [Serializable]
    public class UnitTypeScale
    {
        public UnitType UnitType;
        public float Scale;
    }
}
