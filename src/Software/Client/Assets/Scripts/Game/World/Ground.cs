/*
 * Loads the ground texture for the active theme from Resources and places the ground mesh at the
 * middle of the last segment, hiding the renderer when no texture matches.
 */
using Assets.Scripts.Managers;
using Themes;
using UnityEngine;

namespace World
{
	public class Ground : BaseEnvironment
	{
		protected override string FormattedTextureLoadPath
		{
			get
			{
				return "UI/Textures/Ground/{0}";
			}
		}

		protected override string FormattedThemeSpecificTextureName
		{
			get
			{
				return "{0}_ground_grad";
			}
		}

		protected override Texture GetTexture()
		{
			// For theme T the name becomes T_ground_grad, and the load path becomes
			// UI/Textures/Ground/T_ground_grad.
			string textureName = string.Format(FormattedThemeSpecificTextureName, ThemeManager.ActiveTheme);

			string path = string.Format(FormattedTextureLoadPath, textureName);

			Texture texture = Resources.Load<Texture>(path);
			return texture;
		}

		protected override void Setup(Texture texture)
		{
			if (texture == null)
			{
				this.MeshRenderer.enabled = false;
			}
			else
			{
				this.MeshRenderer.material.SetTexture("_Color_Map", texture);
			}
			// The position is set whether or not a texture was found.
			transform.position = new Vector3(SegmentManager.GetLastSegmentMiddlePosition(), 0, 0);
		}
	}
}
