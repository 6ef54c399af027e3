/*
 * Flipbook animation that moves the main texture offset through a grid of columns by rows cells at
 * framesPerSecond, after first scaling the texture to one cell. It changes the shared material, so
 * every renderer using that material animates together.
 */
using UnityEngine;
using System.Collections;

class AnimatedTexture : MonoBehaviour
{
    public int columns = 3;
    public int rows = 4;
    public float framesPerSecond = 10f;
    int index = 0;
    void Start()
    {
        StartCoroutine(updateTiling());
        Vector2 size = new Vector2(1.0f / columns, 1.0f / rows);
        GetComponent<Renderer>().sharedMaterial.SetTextureScale("_MainTex", size);
    }

    IEnumerator updateTiling()
    {
        while (true)
        {
            // The index is advanced before drawing, so the first frame shown is cell 1 and cell 0
            // appears only after wrapping.
            index++;

            if (index >= rows * columns)
                index = 0;

            // With 3 columns, 4 rows and index 5: x = 5/3 - 1 ≈ 0.667 and y = 1/4 = 0.25.
            Vector2 offset = new Vector2((float)index / columns - (index / columns), (float)(index / columns) / rows);

            GetComponent<Renderer>().sharedMaterial.SetTextureOffset("_MainTex", offset);

            yield return new WaitForSeconds(1.0f / framesPerSecond);
        }
    }
}
