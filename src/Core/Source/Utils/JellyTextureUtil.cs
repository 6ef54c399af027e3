/*
 * Downloads textures over WWW with a per-texture timeout and a fallback texture for failures.
 * LoadTextureFromUrl fetches one URL and yields a TextureLoadData. LoadTexturesFromUrls starts one
 * helper coroutine per URL on the shared helper object, limits how many are in flight, and writes
 * each result into arrays at the index carried as the identifier. Callers read the last yielded
 * value as the result.
 */
using System.Collections;
using MideRel.Coroutines;
using MideRel.Coroutines.Yields.ConcereteYields;
using MideRel.Logs;
using MideRel.Textures.Composites;
using MideRel.Utils;
using UnityEngine;

namespace MideRel.Textures
{
    public static class JellyTextureUtil
    {
        public static IEnumerator LoadTexturesFromUrls(string[] textureUrls, float maxTimeoutSecondsPerTexture = 15f, Texture2D fallbackTexture = null, int maxTextureLoadingAtOnce = 1)
        {
            // Invalid input yields a result with null arrays instead of throwing, unlike the cache
            // manager's batch loader.
            if (textureUrls == null || textureUrls.Length == 0 || maxTextureLoadingAtOnce < 1)
            {
                yield return new TexturesLoadData(null, null);
                yield break;
            }

            var textures = new Texture2D[textureUrls.Length];
            var didLoad = new bool[textureUrls.Length];

            var loadingTextures = 0;
            var loadedTextures = 0;

            for (var textureUrlsIndex = 0; textureUrlsIndex < textureUrls.Length; textureUrlsIndex++)
            {
                // Throttles starts: the loop resumes only after callbacks lower the in-flight
                // count.
                while (loadingTextures > maxTextureLoadingAtOnce)
                {
                    yield return new WaitForFrame();
                }

                loadingTextures++;

                var coroutine = JBMonoHelper.HelperGameObject
                                            .StartJellyCoroutine<TextureLoadDataWithIdentifier>(
                                             LoadTextureFromUrlWithIdentifier(textureUrls[textureUrlsIndex],
                                                                 maxTimeoutSecondsPerTexture, fallbackTexture, textureUrlsIndex));
                // Results are stored by identifier because downloads can finish out of order.
                coroutine.GotValue += data =>
                {
                    var index = (int)data.Identifier;
                    textures[index] = data.Texture;
                    didLoad[index] = data.DidLoad;

                    loadingTextures--;
                    loadedTextures++;
                };
            }

            // Waits for every callback, so the yielded arrays are complete and match textureUrls
            // by index.
            while (loadedTextures < textureUrls.Length)
            {
                yield return new WaitForFrame();
            }

            yield return new TexturesLoadData(didLoad, textures);
        }

        private static IEnumerator LoadTextureFromUrlWithIdentifier(string textureUrl, float maxTimeoutSeconds = 15f, Texture2D fallbackTexture = null, object identifier = null)
        {
            var coroutine = new JellyCoroutine<TextureLoadData>(LoadTextureFromUrl(textureUrl, maxTimeoutSeconds, fallbackTexture));
            yield return coroutine;
            yield return new TextureLoadDataWithIdentifier(identifier, coroutine.Value.DidLoad, coroutine.Value.Texture);
        }

        public static IEnumerator LoadTextureFromUrl(string textureUrl, float maxTimeoutSeconds = 15f, Texture2D fallbackTexture = null)
        {
            JellyLog.Log("LoadTextureFromUrl: Loading texture '{0}' from URL.", LogLevelType.Trace, textureUrl);

            // The using block disposes the WWW request on every path, including the early breaks
            // after a timeout or failure.
            using (var textureGetter = new WWW(textureUrl))
            {
                var wwwWait = new WaitForWWW(textureGetter, maxTimeoutSeconds);
                yield return wwwWait;
                // On timeout the fallback is returned with DidLoad false, the same shape as any
                // other failure.
                if (wwwWait.DidTimeout)
                {
                    JellyLog.Log("Texture loading timed out '{0}'.", LogLevelType.Trace, textureUrl);
                    yield return new TextureLoadData(false,fallbackTexture);
                    yield break;
                }
                //the poor man's text test however in the case of erroneous links we are receieving plain HTML
                //so we can chef the dimensions
                var texture = string.IsNullOrEmpty(textureGetter.error) ? textureGetter.texture : null;
                // A real image that is exactly 8 by 8 pixels is also rejected by this check.
                if (texture == null ||
                    (texture.width == 8 && texture.height == 8))
                {
                    JellyLog.Log("Failed to load texture from URL '{0}'.", LogLevelType.Trace, textureUrl);
                    yield return new TextureLoadData(false, fallbackTexture);
                    yield break;
                }

                JellyLog.Log("Successfully loaded texture from URL '{0}'.", LogLevelType.Trace, textureUrl);
                yield return new TextureLoadData(true, texture);
            }
        }
    }
}
