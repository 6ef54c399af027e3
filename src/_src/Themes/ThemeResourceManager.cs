/*
 * Builds the resource managers for one theme, each rooted at a folder under that theme's
 * GameResources. It also keeps one shared manager for general cells under Themes/Shared. All of
 * them are created only while the application is playing, so in edit mode these fields stay null.
 */
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Utils;
using Types;
using UnityEngine;

namespace Themes
{
	public class ThemeResourceManager
	{
		private const string SHARED = "Themes/Shared/";

		private const string RIFTS = "GameResources/Rifts";

		private const string BUILDINGS = "GameResources/Buildings";

		private const string PROPS = "GameResources/Props";

		private const string GENERAL = "GameResources/General";

		private const string LEVEL_DESIGN = "LevelDesign";

		public readonly ResourceManager<CityPropType, CityProp> CityPropsResourceManager;

		public readonly ResourceManager<BuildingType, Building> BuildingResourceManager;

		public readonly ResourceManager<RiftType, Rift> RiftResourceManager;

		public static readonly ResourceManager<CellType, Cell> GeneralSharedPropsResourceManager;

		static ThemeResourceManager()
		{
			if (Application.isPlaying)
			{
				// The static constructor runs once, on first use of the class, so if that first
				// use happens outside play mode the shared manager is never created.
				GeneralSharedPropsResourceManager = new ResourceManager<CellType, Cell>("Themes/Shared/GameResources/General");
			}
		}

		public ThemeResourceManager(ThemeType selectedThemeType)
		{
			// For a theme named X the root is "Themes/X/", so props load from
			// "Themes/X/GameResources/Props".
			string text = $"Themes/{selectedThemeType}/";
			if (Application.isPlaying)
			{
				CityPropsResourceManager = new ResourceManager<CityPropType, CityProp>(text + "GameResources/Props");
				BuildingResourceManager = new ResourceManager<BuildingType, Building>(text + "GameResources/Buildings");
				RiftResourceManager = new ResourceManager<RiftType, Rift>(text + "GameResources/Rifts");
			}
		}
	}
}
