/*
 * Component that captures a mesh's UVs once, on the first SetUV call that finds a mesh, so atlas
 * remapping can start from them.
 */
using UnityEngine;

namespace MideRel.Textures
{
    public class JBTextureAtlasMonoHelper : MonoBehaviour
    {
        public Vector2[] OriginalUV {get; private set;}

        public void SetUV()
        {
            if (OriginalUV != null)
                return;
            var filter = gameObject.GetComponent<MeshFilter>();
            if (filter == null || filter.mesh == null) return;
            OriginalUV = filter.mesh.uv;
        }
    }
}
