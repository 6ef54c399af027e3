/*
 * Serializable zone piece: a prefab, its footprint size, and a y rotation in degrees.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Types;

namespace Assets.Scripts.LevelDesign
{
    [Serializable]
    public class ZoneElement
    {
        /// <summary>
        /// In ZoneCell's lookup, x is matched against a cell's x scale and y against its z scale.
        /// </summary>
        public Vector2 Size;
        public GameObject Prefab;
        public int Rotation;
    }
}
