using UnityEngine;

namespace Assets.Scripts.Utils
{
    // Put on a level-design object to give it (and optionally its children and their components) hide flags.
    public class HideFlagUtil : MonoBehaviour
    {
        public void SetHideFlags(HideFlags flags, bool includeChildren, bool includeComponents)
        {
            Apply(transform, flags, includeChildren, includeComponents);
        }

        private static void Apply(Transform target, HideFlags flags, bool includeChildren, bool includeComponents)
        {
            target.gameObject.hideFlags = flags;

            if (includeComponents)
            {
                foreach (Component component in target.GetComponents<Component>())
                {
                    component.hideFlags = flags;
                }
            }

            if (!includeChildren)
            {
                return;
            }

            for (int i = 0; i < target.childCount; i++)
            {
                Apply(target.GetChild(i), flags, true, includeComponents);
            }
        }
    }
}
