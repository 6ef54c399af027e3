/*
 * Controls one material shared by the matching renderers under this object, so effects can change
 * its properties in one place. On first use TryGetRenderers collects child renderers and keeps
 * those that pass the shader, material name and object name filters. It takes an instance of the
 * first kept renderer's material as the shared material and caches its original additive and tint
 * colors. Each setter writes to that material and assigns it to every kept renderer, dropping
 * destroyed ones. Tweens drive float properties over time, and Destroyed fires when the component
 * is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MideRel.Extensions;
using UnityEngine;
using Assets.Scripts.Utils;
using static Assets.Scripts.Utils.TweenEases;
using System.Linq;

namespace Assets.Scripts.FX
{
	// The mapping to the active hash values
	public static class MaterialConsts
	{
        /// <summary>
        /// Maps each MaterialProperty to a shader property ID, computed once when the class is
        /// first used. Color and TintColor both resolve to _TintColor.
        /// </summary>
        public static readonly Dictionary<MaterialProperty, int> PropertyDictionary = new Dictionary<MaterialProperty, int>
        {
            {MaterialProperty.AdditiveMagnitude, Shader.PropertyToID("_AdditiveMagnitude")},
            {MaterialProperty.RefractionMagnitude, Shader.PropertyToID("_RefractionMagnitude")},
            {MaterialProperty.Opacity, Shader.PropertyToID("_Opacity")},
            {MaterialProperty.AdditiveColor, Shader.PropertyToID("_AdditiveColor")},
            {MaterialProperty.Color, Shader.PropertyToID("_TintColor")},
            {MaterialProperty.FresnelStrength, Shader.PropertyToID("_FresnelStrength")},
            {MaterialProperty.FresnelColor, Shader.PropertyToID("_FresnelColor")},
            {MaterialProperty.UVOffsetOpacity, Shader.PropertyToID("_UV_OffsetOpacity")},
            {MaterialProperty.OutlineColor, Shader.PropertyToID("_OutlineColor")},
            {MaterialProperty.OutlineWidth, Shader.PropertyToID("_OutlineWidth")},
            {MaterialProperty.TintColor, Shader.PropertyToID("_TintColor")},
            {MaterialProperty.MaskXScale, Shader.PropertyToID("_MaskXScale")},
            {MaterialProperty.AdditiveUvColor, Shader.PropertyToID("_AdditiveUvColor") },
        };
	}

	public class MaterialController : MonoBehaviour
	{
        /// <summary>
        /// Raised from OnDestroy with this controller as the argument.
        /// </summary>
        public event Action<MaterialController> Destroyed;

        #region Fields And Properties

        [SerializeField]
        [Tooltip("A list of material shaders used on this object that should not be ignored by the controller")]
        private Shader[] _baseShaders;

        [Tooltip("A list of materials used on this object that should not be ignored by the controller")]
        [SerializeField]
        private Material[] _baseMaterials;

        /// <summary>
        /// Renderers on objects with exactly these names are never controlled.
        /// </summary>
        private readonly string[] _excludedRendererNames = new string[] { "Blob Shadow", "RotorBladeEffect" };

        /// <summary>
        /// Material instance that all kept renderers share. It is null until renderers are found or
        /// SetMaterial assigns one.
        /// </summary>
        private Material _sharedMaterial;
        private List<Renderer> _renderers;

        private Renderer[] _childRenderers;
        /// <summary>
        /// Read from the shared material when renderers are first found. The additive color is used
        /// for restoring it, and the tint color as the start of tint blending.
        /// </summary>
        private Color _originalAdditiveColor;
        private Color _originalTintColor;

		/// <summary>
		/// Runs the renderer search whenever it is read while no material is set, so it stays null
		/// and keeps searching when no renderer matches.
		/// </summary>
		public Material SharedMaterial
		{
			get
			{
				if (_sharedMaterial == null)
				{
					TryGetRenderers();
				}

				return _sharedMaterial;
			}
		}

        #endregion Fields And Properties

        #region API

        private void TryCacheAdditiveColor()
        {
            // When the material lacks the property, the cached color keeps its default value.
            if (!_sharedMaterial.HasProperty(GetPropertyHash(MaterialProperty.AdditiveColor)))
            {
                return;
            }

            _originalAdditiveColor = _sharedMaterial.GetColor(GetPropertyHash(MaterialProperty.AdditiveColor));
        }

        private void TryCacheTintColor()
        {
            if (!_sharedMaterial.HasProperty(GetPropertyHash(MaterialProperty.TintColor)))
            {
                return;
            }

            _originalTintColor = _sharedMaterial.GetColor(GetPropertyHash(MaterialProperty.TintColor));
        }

        public void SetMaterial(Material material)
        {
            // Renderers are gathered only once here, and the given material then replaces whatever
            // TryGetRenderers picked.
            if (_renderers == null) { TryGetRenderers(); }

            _sharedMaterial = material;

            UpdateMaterials();
        }

        #endregion API

        #region Internal methods

        private void TryGetRenderers()
        {
            // Passing true includes renderers on inactive children.
            _childRenderers = GetComponentsInChildren<Renderer>(true);
            _renderers = _childRenderers.IsNullOrEmpty() ? new List<Renderer>() : GetComponentsInChildren<Renderer>(true).ToList();
            string[] baseMaterialNames = new string[_baseMaterials.Length];
            for (int i = 0; i < _baseMaterials.Length; i++) { baseMaterialNames[i] = _baseMaterials[i].name; }
            for (int i = _renderers.Count - 1; i >= 0; i--)
            {
                // A renderer is dropped when it has no material, when _baseShaders is set and does
                // not list its shader, when its object name is excluded, or when its material name
                // matches no base material. Walking backwards keeps indices valid across RemoveAt.
                if (_renderers[i].sharedMaterial == null
                        || (_baseShaders != null && !_baseShaders.Contains(_renderers[i].sharedMaterial.shader))
                        || (_excludedRendererNames != null && _excludedRendererNames.Contains(_renderers[i].gameObject.name))
                        || (_baseMaterials != null && !baseMaterialNames.Contains(_renderers[i].sharedMaterial.name)))
                {
                    _renderers.RemoveAt(i);
                }
            }

            // With no match the shared material stays null, so setters warn or return early.
            if(_renderers.Count == 0)
            {
                Debug.LogWarningFormat("Material Controller has no matching renderers on children {0}", gameObject.name);
                return;
            }

            SetupMaterials();

            TryCacheAdditiveColor();
            TryCacheTintColor();
        }

        private void SetupMaterials()
        {
            // Reading material creates an instance, so changes do not touch the material asset or
            // other objects that use it.
            _sharedMaterial = _renderers[0].material;
        }

        private void UpdateMaterials()
        {
            // Reading SharedMaterial can start the renderer search when no material is set yet.
            if (!SharedMaterial || _renderers == null || _renderers.Count == 0) { return; }

            for (int i = _renderers.Count - 1; i >= 0; i--)
            {
                Renderer rendererAtIndex = _renderers[i];

				if (rendererAtIndex == null)
                {
                    _renderers.RemoveAt(i);
                    continue;
                }

                // Every kept renderer gets the same instance, so one property change shows on all
                // of them.
                rendererAtIndex.sharedMaterial = _sharedMaterial;
            }
        }

        public void SetMaterialProperty(MaterialProperty materialProperty, float value)
        {
            if (!SharedMaterial)
            {
                Debug.LogWarningFormat("Tried to set {0} property of object {1}, but the shared material is null", materialProperty, gameObject.name);
                return;
            }

            // Float values go straight to the shader, but for TintColor the value is a blend
            // factor.
            if (materialProperty != MaterialProperty.TintColor)
            {
                _sharedMaterial.SetFloat(GetPropertyHash(materialProperty), value);
            }
            else if (materialProperty == MaterialProperty.TintColor)
            {
                // Example: value 0 restores the cached original tint, 1 gives white, and 0.5 lies
                // halfway between them.
                Color linearlyInterpolated = Color.Lerp(_originalTintColor, Color.white, value);
                _sharedMaterial.SetColor(GetPropertyHash(materialProperty), linearlyInterpolated);
            }

            UpdateMaterials();
        }

        public float GetFloatMaterialPropertyValue(MaterialProperty materialProperty)
        {
            if (!SharedMaterial)
            {
                Debug.LogWarningFormat("Tried to get float property {0} from shared material of object {1}, but the shared material is null", materialProperty, gameObject.name);
                // Returns 0 when there is no shared material.
                return 0;
            }

            return _sharedMaterial.GetFloat(GetPropertyHash(materialProperty));
        }

        public Color GetColorMaterialPropertyValue(MaterialProperty materialProperty)
        {
            if (!SharedMaterial)
            {
                Debug.LogWarningFormat("Tried to get color property {0} from shared material of object {1}, but the shared material is null", materialProperty, gameObject.name);
                // Returns white when there is no shared material.
                return Color.white;
            }

            return _sharedMaterial.GetColor(GetPropertyHash(materialProperty));
        }

        public bool HasMaterialProperty(MaterialProperty materialProperty)
        {
            if (!SharedMaterial)
            {
                return false;
            }

            return _sharedMaterial.HasProperty(GetPropertyHash(materialProperty));
        }

        public void SetMaterialProperty(MaterialProperty materialProperty, Color color)
        {
            if (!SharedMaterial) { return; }

            _sharedMaterial.SetColor(GetPropertyHash(materialProperty), color);

            UpdateMaterials();
        }

        public void SetAdditiveColor(Color additiveColor)
        {
            if (!SharedMaterial)
            {
                Debug.LogWarningFormat("Tried to set additiver color of object {0}, but the shared material is null", gameObject.name);
                return;
            }

            _sharedMaterial.SetColor(GetPropertyHash(MaterialProperty.AdditiveColor), additiveColor);

            UpdateMaterials();
        }

        public void ResetAdditiveColor()
        {
            // Restores the color cached by TryGetRenderers. SetMaterial does not refresh that
            // cache.
            SetAdditiveColor(_originalAdditiveColor);
        }

        private int GetPropertyHash(MaterialProperty materialProperty)
        {
            int materialHash;
            if (!MaterialConsts.PropertyDictionary.TryGetValue(materialProperty, out materialHash))
            {
                Debug.LogWarning("Attempted to change a material property but no such property found on property dictionary");
                // Properties missing from the dictionary fall back to ID 0 after the warning.
                return 0;
            }

            return materialHash;
        }

        public IEnumerator TweenAdditive(Color additiveColor, float startMagnitude, float endMagnitude, float tweenDuration, EaseType easeType = EaseType.linear)
        {
            // The additive color is set before the magnitude tween and restored only after it
            // finishes, so stopping this coroutine early leaves the tween color in place.
            SetAdditiveColor(additiveColor);
            yield return TweenMaterialProperty(MaterialProperty.AdditiveMagnitude, startMagnitude, endMagnitude, tweenDuration, easeType);
            ResetAdditiveColor();
        }

        public IEnumerator TweenMaterialProperty(MaterialProperty materialProperty, float startValue, float endValue, float tweenDuration, EaseType easeType = EaseType.linear)
        {
            // Every tween step goes through SetMaterialProperty, which reassigns the material to
            // all kept renderers on each step.
            yield return FastTween.Tween(startValue, endValue, tweenDuration, value => SetMaterialProperty(materialProperty, value));
        }

        #endregion Internal methods

        #region Unity Methods

        private void OnDestroy()
        {
            // Notifies listeners with this controller as it is destroyed.
            Destroyed.SafeInvoke(this);
        }

        #endregion Unity Methods
	}
}
