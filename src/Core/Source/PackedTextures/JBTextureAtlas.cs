/*
 * Packs a set of textures into one atlas texture, makes a material that uses it, and remaps mesh
 * UVs so a renderer shows one packed sprite. The constructor fills the atlas texture and its
 * normalized rects, plus a key lookup when the key count matches the rect count. The public
 * setters find a rect by key or by index and share one private routine that assigns the material
 * and rewrites the UVs. That routine keeps each mesh's first UVs on a JBTextureAtlasMonoHelper, so
 * repeated calls remap from the originals instead of compounding.
 */
using System.Collections.Generic;
using MideRel.Logs;
using UnityEngine;

namespace MideRel.Textures
{
    public class JBTextureAtlas
    {

        public Texture2D AtlasTexture { get; private set; }
        public Material AtlasMaterial { get; private set; }

        readonly Rect[] _atlasRects;
        readonly Dictionary<string, Rect> _atlasLookup;

        public JBTextureAtlas(string[] keys, Texture2D[] textures, Shader shaderToUse = null)
        {
            // On empty input every field stays null, so later calls only warn or do nothing.
            if (textures == null || textures.Length == 0)
            {
                JellyLog.Log("JBTextureAtlas: Tried to pack a null or empty texture array.", LogLevelType.Warn);
                return;
            }

            AtlasTexture = new Texture2D(2048, 2048, TextureFormat.ARGB32, false);
            // PackTextures uses no padding, caps the atlas at 2048 pixels and makes it no longer
            // readable. It returns rects in 0..1 UV space, one per input texture, in the same
            // order.
            _atlasRects = AtlasTexture.PackTextures(textures, 0, 2048, true);

            AtlasMaterial = new Material(shaderToUse ?? Shader.Find("Diffuse")) { mainTexture = AtlasTexture };

            // Keys are used only when their count matches the rects; otherwise key lookups always
            // return null. A duplicate or null key makes Add throw.
            if (keys != null && keys.Length == _atlasRects.Length)
            {
                _atlasLookup = new Dictionary<string, Rect>(_atlasRects.Length);
                for (var i = 0; i < _atlasRects.Length; i++)
                    _atlasLookup.Add(keys[i], _atlasRects[i]);
            }
        }

        public void SetMeshSpriteByKey(MeshRenderer renderer, string key)
        {
            var rect = GetRectByKey(key);
            if (rect == null)
            {
                JellyLog.Log("SetMeshSpriteByKey: No such key found {0}.", LogLevelType.Warn, key);
                return;
            }

            SetMeshUVAndMaterialForSprite((Rect)rect, renderer);
        }

        public void SetMeshSpriteByIndex(MeshRenderer renderer, int spriteIndex)
        {
            if (_atlasRects == null ||
                spriteIndex < 0 ||
                spriteIndex >= _atlasRects.Length)
            {
                JellyLog.Log("SetMeshSpriteByIndex: No such index found {0}.", LogLevelType.Warn, spriteIndex);
                return;
            }

            SetMeshUVAndMaterialForSprite(_atlasRects[spriteIndex], renderer);
        }

        void SetMeshUVAndMaterialForSprite(Rect uvRect, MeshRenderer renderer)
        {
            if (renderer == null || AtlasMaterial == null) return;

            var filter = renderer.GetComponent<MeshFilter>();
            if (filter == null) return;

            var mesh = filter.mesh;
            if (mesh == null) return;
            renderer.material = AtlasMaterial;

            Vector2[] defUV = null;

            var monoHelper = renderer.GetComponent<JBTextureAtlasMonoHelper>();

            // The first call for a renderer records the untouched UVs, and later calls reuse them,
            // so switching sprites always maps from the original UVs.
            if (monoHelper == null)
            {
                monoHelper = renderer.gameObject.AddComponent<JBTextureAtlasMonoHelper>();
                monoHelper.SetUV();
                defUV = mesh.uv;
            }
            else
                defUV = monoHelper.OriginalUV;

            var newUV = new Vector2[defUV.Length];
            for (var i = 0; i < newUV.Length; i++)
            {
                var uv = defUV[i];
                // Scales each original UV into the sprite rect. For example, uv (1, 0.5) with rect
                // x 0.5, y 0, width 0.25 and height 0.5 becomes (0.75, 0.25).
                newUV[i] = new Vector2(uv.x * uvRect.width + uvRect.x, uv.y * uvRect.height + uvRect.y);
            }
            mesh.uv = newUV;

        }

        public Rect? GetSpriteRectByKey(string key)
        {
            var rect = GetRectByKey(key);
            if (rect == null)
                return null;

            var r = new Rect((Rect)rect);
            // Converts the normalized rect to pixels using the packed atlas size. For example, x
            // 0.5 in a 1024-wide atlas gives 512.
            r.position = new Vector2(r.position.x * AtlasTexture.width, r.y * AtlasTexture.height);
            r.size = new Vector2(r.size.x * AtlasTexture.width, r.size.y * AtlasTexture.height);

            return r;
        }

        Rect? GetRectByKey(string key)
        {
            // Returns null whenever the atlas was not built or the keys were not accepted.
            if (AtlasTexture == null || _atlasRects == null || _atlasLookup == null)
                return null;

            Rect result;
            if (!_atlasLookup.TryGetValue(key, out result))
                return null;

            return result;
        }

    }
}
