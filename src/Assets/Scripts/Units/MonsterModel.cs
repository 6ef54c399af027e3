using UnityEngine;

namespace Assets.Scripts.Units
{
    /// <summary>
    /// The model of a monster unit. A monster's meshes stay hidden until its spawn animation plays
    /// (UnitVisualController), so the model can show or hide them.
    /// </summary>
    public class MonsterModel : BaseUnitModel
    {
        #region Members

        [SerializeField]
        [Tooltip("The renderers hidden until the monster spawns (all child renderers when empty)")]
        private Renderer[] _meshRenderers;

        #endregion

        public void SetMeshVisibility(bool isVisible)
        {
            if (_meshRenderers == null || _meshRenderers.Length == 0)
            {
                _meshRenderers = GetComponentsInChildren<Renderer>(true);
            }

            foreach (var meshRenderer in _meshRenderers)
            {
                if (meshRenderer != null)
                {
                    meshRenderer.enabled = isVisible;
                }
            }
        }
    }
}
