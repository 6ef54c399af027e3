/*
 * Builds JBTextureAtlas instances from textures already in memory, or by first loading URLs
 * (through the disk cache or directly) and then packing whatever loaded. LoadAndPackTextures
 * yields the atlas as its final value.
 */
using System.Collections;
using System.Collections.Generic;
using MideRel.Coroutines;
using MideRel.Coroutines.Yields.ConcereteYields;
using MideRel.Logs;
using MideRel.Textures.Composites;
using UnityEngine;

namespace MideRel.Textures
{
    public static class JellyTextureAtlasManager
    {
        /// <summary>
        /// Only reorders the arguments for the atlas constructor; keys may be null.
        /// </summary>
        public static JBTextureAtlas PackTextures(Texture2D[] textures, string[] keys = null, Shader shaderToUse = null)
        {
            return new JBTextureAtlas(keys, textures, shaderToUse);
        }

        public static IEnumerator LoadAndPackTextures(string[] textureURLs, string[] keys = null, Shader shaderToUse = null,
                                                        float singleTextureLoadTimeout = 5f, int maxConcurrentTextureLoad = 1,
                                                        Texture2D fallbackTexture = null, bool useCache = true)
        {
            // Keys, when given, must match the URLs one to one so they can be filtered by the same
            // index.
            if (textureURLs == null || textureURLs.Length == 0 ||
                (keys != null && textureURLs.Length != keys.Length))
            {
                JellyLog.Log("LoadAndPackTextures: Invalid parameters received!", LogLevelType.Warn);
                yield break;
            }

            JellyCoroutine<TexturesLoadData> loadCoroutine;
            if (useCache)
                loadCoroutine = new JellyCoroutine<TexturesLoadData>(JellyTextureCacheManager.GetTextures(textureURLs, singleTextureLoadTimeout, fallbackTexture, true, maxConcurrentTextureLoad));
            else
                loadCoroutine = new JellyCoroutine<TexturesLoadData>(JellyTextureUtil.LoadTexturesFromUrls(textureURLs, singleTextureLoadTimeout, fallbackTexture, maxConcurrentTextureLoad));

            yield return loadCoroutine;

            // A loader exception, such as GetTextures rejecting its parameters, is rethrown to the
            // caller.
            if (loadCoroutine.Exception != null)
                throw loadCoroutine.Exception;

            var loadData = loadCoroutine.Value;
            var finalizedTextures = new List<Texture2D>();
            var finalizedKeys = new List<string>();
            // Keys are dropped together with their textures so both lists stay aligned. For
            // example, three URLs where the second yields null pack two textures with keys [k0,
            // k2]. A non-null fallback is packed in place of a failed texture.
            for (var i = 0; i < loadData.Textures.Length; i++)
            {
                //if the texture cache has failed and we still didn't get a texture we'll ignore the texture
                if (loadData.Textures[i] != null)
                {
                    finalizedTextures.Add(loadData.Textures[i]);
                    if (keys != null)
                        finalizedKeys.Add(keys[i]);
                }
            }

            // If nothing loaded, the atlas is built from an empty array and stays unusable.
            yield return PackTextures(finalizedTextures.ToArray(), keys != null ? finalizedKeys.ToArray() : null, shaderToUse);
        }
    }
}
