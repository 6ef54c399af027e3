/*
 * Holds the active theme and its loaded resources as static state. SetTheme rebuilds the resource
 * manager and loads the theme's materials asset when the theme changes or after a cleanup, then
 * raises ActiveThemeChanged. Any switch to a scene whose build index is not 2 clears the loaded
 * resources.
 */
using System;
using Types;
using UnityEngine.SceneManagement;

namespace Themes
{
	public static class ThemeManager
	{
		private const string THEME_MATERIALS_PATH = "Themes/{0}/Materials/ThemeMaterials";

		private static bool _isInitialized;

		private static ThemeType _activeTheme;

		public static ThemeType ActiveTheme
		{
			get
			{
				return _activeTheme;
			}
			private set
			{
				_activeTheme = value;
				ActiveThemeChanged.SafeInvoke(value);
			}
		}

		public static ThemeResourceManager ThemeResourceManager { get; private set; }

		public static ThemeMaterials ThemeMaterials { get; private set; }

		public static event Action<ThemeType> ActiveThemeChanged;

		static ThemeManager()
		{
			SceneManager.activeSceneChanged += delegate(Scene _, Scene scene)
			{
				if (scene.buildIndex != 2)
				{
					Cleanup();
				}
			};
		}

		public static void SetTheme(ThemeType themeType)
		{
			// Setting the same theme again does nothing unless Cleanup ran in between, which
			// forces a reload.
			if (ActiveTheme != themeType || !_isInitialized)
			{
				_isInitialized = true;
				ThemeResourceManager = new ThemeResourceManager(themeType);
				ThemeMaterials = UnityEngine.Resources.Load(string.Format("Themes/{0}/Materials/ThemeMaterials", themeType)) as ThemeMaterials;
				ActiveTheme = themeType;
			}
		}

		public static void Cleanup()
		{
			_isInitialized = false;
			ThemeResourceManager = null;
			ThemeMaterials = null;
		}
	}
}
