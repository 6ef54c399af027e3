/*
 * Ground strip that picks its texture by the active theme and stretches over the latest segment.
 * Setup centres it on that segment along x and scales it to the segment's length and depth.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Themes;
using UnityEngine;
using World;

namespace Assets.Scripts.World
{
    [RequireComponent(typeof(MeshRenderer))]
    public class Asphalt : BaseEnvironment
    {
        private const float SCALING_FACTOR = 1;

        /// <summary>
        /// Format to load texture from resources. 0 = Theme specific texture name
        /// </summary>
        protected override string FormattedTextureLoadPath => "UI/Textures/Asphalt/{0}";

        protected override string FormattedThemeSpecificTextureName => "{0}_Asphalt";

        protected override Texture GetTexture()
        {
            // In unit preview no texture is loaded, so Setup hides the renderer but still
            // positions it.
            if (GameManager.ClientState == ClientStateType.UnitPreview) return null;

            // The theme name fills the inner format, which fills the path: a theme Desert yields
            // UI/Textures/Asphalt/Desert_Asphalt.
            var texturePath = string.Format(FormattedTextureLoadPath,
                string.Format(FormattedThemeSpecificTextureName, ThemeManager.ActiveTheme));

            var texture = Resources.Load<Texture>(texturePath);
            return texture;
        }

        protected override void Setup(Texture texture)
        {
            if (texture == null)
            {
                MeshRenderer.enabled = false;
            }
            else
            {
                MeshRenderer.material.SetTexture("_MainTex", texture);
            }

            transform.position = new Vector3(SegmentManager.GetLastSegmentMiddlePosition(), 0, 0);
            transform.localScale = new Vector3(SegmentManager.GetLastSegmentLength() * SCALING_FACTOR,
                SegmentManager.GetSegmentDepth() * SCALING_FACTOR, 1);
        }
    }
}
