/*
 * Shifts this renderer's material render queue by _modifier once in Awake, then removes itself on
 * every path.
 */
using UnityEngine;

public class RenderQueueModifier : MonoBehaviour
{
    [SerializeField][Tooltip("Amount to change render queue of material")] private int _modifier;
    private void Awake()
    {
        if (_modifier == 0)
        {
            Destroy(this);
            return;
        }

        Renderer rendererComponent = GetComponent<Renderer>();
        if (rendererComponent == null)
        {
            Destroy(this);
            return;
        }

        // Renderer.material gives this renderer its own material instance, so other objects
        // sharing the asset keep their queue; a queue of 3000 with a modifier of 10 becomes 3010.
        Material material = rendererComponent.material;
        if (material == null)
        {
            Destroy(this);
            return;
        }

        material.renderQueue += _modifier;
        Destroy(this);
    }
}
