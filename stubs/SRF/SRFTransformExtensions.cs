// Stand-in for the SRF library's Transform extensions (namespace SRF, shipped with SRDebugger; not rebuilt):
// GetChildren lists a transform's direct children, taken as a copy so callers may destroy them while iterating.
using System.Collections.Generic;
using UnityEngine;

namespace SRF
{
    public static class SRFTransformExtensions
    {
        public static IEnumerable<Transform> GetChildren(this Transform t)
        {
            var children = new List<Transform>(t.childCount);
            for (int i = 0; i < t.childCount; i++) children.Add(t.GetChild(i));
            return children;
        }
    }
}
