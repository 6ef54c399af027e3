/*
 * Asset that holds the four materials a theme uses; the theme manager loads one per theme.
 */
using UnityEngine;

namespace Themes
{
	[CreateAssetMenu(menuName = "Theme/Materials", fileName = "ThemeMaterials")]
	public class ThemeMaterials : ScriptableObject
	{
		public Material Color;

		public Material Additive;

		public Material Transparent;

		public Material Bounds;
	}
}
