/*
 * Serializable pair of a mesh and its materials for a terrain piece.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    [Serializable]
    public class MeshVerticesData
    {
        public Mesh SharedMesh;
        public Material[] SharedMaterials;
    }
}
