/*
 * Loads textures by URL with a disk cache. Images are saved as PNG files under the persistent data
 * path, named from the URL's hash, and each file's save date is kept in PlayerPrefs. GetTexture
 * uses a cached file that is still inside the day window; otherwise it deletes the cache entry,
 * downloads through JellyTextureUtil and stores a successful download. GetTextures runs GetTexture
 * for many URLs through helper coroutines and gathers the results by index. The PlayerPrefs date
 * decides whether a cache entry exists, so file writes and date updates are kept in step.
 */
using System;
using System.Collections;
using System.IO;
using MideRel.Coroutines;
using MideRel.Coroutines.Yields.ConcereteYields;
using MideRel.Logs;
using MideRel.Textures.Composites;
using MideRel.Utils;
using UnityEngine;

namespace MideRel.Textures
{
	public static class JellyTextureCacheManager
	{
		public static int CacheWindowDays
		{
			get { return _cacheWindowDays; }
			set
			{
				// Zero and negative values are ignored with a warning, and the previous window is
				// kept.
				if (value <= 0)
				{
					JellyLog.Log("TextureCacheManager: Attempted to set negative number to CacheWindowDays", LogLevelType.Warn);
					return;
				}

				_cacheWindowDays = value;
			}
		}

		private const string UNFORMATTED_CACHED_FILE_PLAYERPREFS_KEY   = "{0}_cache";
		
		private static int _cacheWindowDays = 7;

		public static IEnumerator GetTextures(string[] textureURLs, float timeoutSeconds = 5f, Texture2D fallbackTexture = null, bool loadFromWebIfNotCachced = true, int maxTextureLoadingAtOnce = 1)
		{
			if (textureURLs == null || textureURLs.Length == 0 || maxTextureLoadingAtOnce < 1)
			{
				throw new Exception("GetTextures: Received invalid parameters.");
			}

			var textures = new Texture2D[textureURLs.Length];
			var didLoad = new bool[textureURLs.Length];

			var loadingTextures = 0;
			var loadedTextures = 0;

			for (var textureURLsIndex = 0; textureURLsIndex < textureURLs.Length; textureURLsIndex++)
			{
				// Waits while the in-flight count is above the limit; the callback below
				// decrements it when a load finishes.
				while (loadingTextures > maxTextureLoadingAtOnce)
				{
					yield return new WaitForFrame();
				}

				loadingTextures++;

				// Each load runs on the shared helper object and gets its array index as its
				// identifier, so results land in place whatever order they finish in.
				var coroutine = JBMonoHelper.HelperGameObject.StartJellyCoroutine<TextureLoadDataWithIdentifier>(
					GetTextureWithIdentifier(textureURLs[textureURLsIndex], timeoutSeconds, fallbackTexture,
					                         loadFromWebIfNotCachced, textureURLsIndex));

				coroutine.GotValue += data =>
				{
					loadingTextures--;
					loadedTextures++;
					var index = (int)data.Identifier;
					didLoad[index] = data.DidLoad;
					textures[index] = data.Texture;
				};
			}

			// Completion is counted by the callbacks, not by loop position, so this waits for the
			// last outstanding load.
			while (loadedTextures < textureURLs.Length)
			{
				yield return new WaitForFrame();
			}

			yield return new TexturesLoadData(didLoad, textures);
		}

		/// <summary>
		/// Wraps GetTexture so its result carries the caller's identifier back through GotValue.
		/// </summary>
		private static IEnumerator GetTextureWithIdentifier(string textureURL, float timeoutSeconds = 5f, Texture2D fallbackTexture = null, 
		                                                    bool loadFromWebIfNotCachced = true, object identifier = null)
		{
			var coroutine = new JellyCoroutine<TextureLoadData>(GetTexture(textureURL, timeoutSeconds, fallbackTexture, loadFromWebIfNotCachced));
			yield return coroutine;
			yield return new TextureLoadDataWithIdentifier(identifier, coroutine.Value.DidLoad, coroutine.Value.Texture);
		}

		public static IEnumerator GetTexture(string textureURL, float timeoutSeconds = 5f, Texture2D fallbackTexture = null, bool loadFromWebIfNotCachced = true)
		{
			JellyLog.Log("Try and get a texture for '{0}'.", LogLevelType.Trace, textureURL);
            
			if (string.IsNullOrEmpty(textureURL))
			{
				yield return new TextureLoadData(false, fallbackTexture);
				yield break;
			}

			//first get from local storage
			var textureCache = GetTextureCacheDate(textureURL);
			// The date is stored without a time of day. With the default seven-day window, an
			// entry saved at any hour is used until midnight seven days after that date.
			if (textureCache != null
				&& (Convert.ToDateTime(textureCache).AddDays(CacheWindowDays) > DateTime.Now))
			{
				JellyLog.Log("Found cached image '{0}' from {1}.", LogLevelType.Trace, textureURL, textureCache);

				var loadCoroutine = new JellyCoroutine<TextureLoadData>(JellyTextureUtil.LoadTextureFromUrl(string.Format("file://{0}", GetFilePath(textureURL)), timeoutSeconds, fallbackTexture));
				yield return loadCoroutine;
				// If the cached file fails to load, execution falls through to the web path and a
				// later value is yielded.
				yield return loadCoroutine.Value;
				if (loadCoroutine.Value.DidLoad)
					yield break;
			}

			// Clears an expired or unreadable entry so that a fresh download replaces it.
			DeleteTextureCache(textureURL);
			JellyLog.Log("No cached image found for '{0}'.", LogLevelType.Trace, textureURL);

			if (!loadFromWebIfNotCachced)
			{
				yield return new TextureLoadData(false, fallbackTexture);
				yield break;
			}

			//try and get from the internet
			var loadTextureCoroutine = new JellyCoroutine<TextureLoadData>(JellyTextureUtil.LoadTextureFromUrl(textureURL, timeoutSeconds, fallbackTexture));
			yield return loadTextureCoroutine;
			if (loadTextureCoroutine.Exception != null)
			{
				JellyLog.Log("Load texture coroutine failed for '{0}'.", LogLevelType.Trace, textureURL);
				yield return new TextureLoadData(false, fallbackTexture);
				yield break;
			}

			var texture = loadTextureCoroutine.Value.Texture;
			// The loader returns the fallback object itself on failure, so reference equality
			// detects a failed download.
			if (texture == fallbackTexture)
			{
				JellyLog.Log("Didn't receieve a texture for '{0}'.", LogLevelType.Trace, textureURL);
				ClearTextureCacheDate(textureURL);
				yield return new TextureLoadData(false, fallbackTexture);
				yield break;
			}

			if (loadTextureCoroutine.Value.DidLoad)
			{
				StoreTexture(texture, textureURL);
			}

			yield return new TextureLoadData(true, texture);
		}

		private static void StoreTexture(Texture2D toStore, string textureURL)
		{
			if (toStore == null || string.IsNullOrEmpty(textureURL))
				return;

			JellyLog.Log("Caching texture '{0}'.", LogLevelType.Trace, textureURL);
			FileStream   fs     = null;
			BinaryWriter writer = null;
			var          error  = false;
			try
			{
				var texBytes = toStore.EncodeToPNG();
				var fullPath = GetFilePath(textureURL);

				fs     = new FileStream(fullPath, FileMode.OpenOrCreate);
				writer = new BinaryWriter(fs);

				writer.Write(texBytes);
			}
			catch (Exception e)
			{
				JellyLog.Log(string.Format("Exception while trying to cache texture:\n{0}\n{1}", e.Message, e.StackTrace), LogLevelType.Exception);
				error = true;
			}
			finally
			{
				// Closed in finally so the file handle is released even when encoding or writing
				// throws.
				if (writer != null) writer.Close();
				if (fs != null) fs.Close();
			}

			// Only a completed write gets a date, so GetTexture never treats a failed write as
			// cached.
			if (!error)
				SetTextureCacheDate(textureURL);
		}

		public static void DeleteTextureCache(string textureURL)
		{
			// Without a stored date the file is left alone; the date key is what marks an entry as
			// cached.
			if (GetTextureCacheDate(textureURL) == null)
			{
				JellyLog.Log("DeleteTextureCache: Cached texture not found.", LogLevelType.Trace);
				return;
			}

			try
			{
				//delete from file system
				var fullPath = GetFilePath(textureURL);
				if (File.Exists(fullPath))
					File.Delete(fullPath);
			}
			catch (Exception e)
			{
				JellyLog.Log(string.Format("Exception while trying to delete cached texture:\n{0}\n{1}", e.Message, e.StackTrace), LogLevelType.Exception);
			}

			ClearTextureCacheDate(textureURL);
			JellyLog.Log("Deleted cached texture '{0}'.", LogLevelType.Trace, textureURL);
		}

		private static void SetTextureCacheDate(string textureURL)
		{
			JellyLog.Log("Setting cache date for texture '{0}'.", LogLevelType.Trace, textureURL);
			var originalCacheKey = GetFilePlayerPrefsKey(textureURL);
			PlayerPrefs.SetString(originalCacheKey, DateTime.Now.ToShortDateString());
		}

		private static void ClearTextureCacheDate(string textureURL)
		{
			var originalCacheKey = GetFilePlayerPrefsKey(textureURL);
			PlayerPrefs.DeleteKey(originalCacheKey);
		}

		private static DateTime? GetTextureCacheDate(string textureURL)
		{
			var originalCacheKey   = GetFilePlayerPrefsKey(textureURL);
			var originalCacheValue = PlayerPrefs.GetString(originalCacheKey, string.Empty);

			// An empty or missing value means the texture is not cached.
			if (originalCacheValue == string.Empty)
				return null;

			return Convert.ToDateTime(originalCacheValue);
		}

		private static string GetFilePlayerPrefsKey(string textureURL)
		{
			return string.Format(UNFORMATTED_CACHED_FILE_PLAYERPREFS_KEY, GetFileNameByURL(textureURL));
		}

		private static string GetFileNameByURL(string textureURL)
		{
			// The name is the URL string's hash code, such as "12345.png"; the PlayerPrefs key
			// appends "_cache" to it.
			return string.Format("{0}.png", textureURL.GetHashCode());
		}

		private static string GetFilePath(string textureURL)
		{
			return Path.Combine(Application.persistentDataPath, GetFileNameByURL(textureURL));
		}
	}
}
