/*
 * Serialized pose for one unit type's armory model; Rotation is used as local Euler angles.
 */
using Assets.Scripts.Units;
using System;
using UnityEngine;

namespace Assets.Scripts.Lobby.Armory
{
    [Serializable]
    public class UnitDisplayData
    {
        public UnitType UnitType;
        public Vector3 Position = Vector3.zero;
        public Vector3 Rotation = Vector3.zero;
        public Vector3 Scale = Vector3.one;
    }
}
