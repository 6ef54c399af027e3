// Global namespace: the abilities, unit models and FX that name it do so without a using.
// A shader property a MaterialController sets, gets or tweens (MaterialController.PropertyDictionary holds the ids).
public enum MaterialProperty
{
    AdditiveMagnitude,
    RefractionMagnitude,
    Opacity,
    AdditiveColor,
    Color,
    FresnelStrength,
    FresnelColor,
    UVOffsetOpacity,
    OutlineColor,
    OutlineWidth,
    TintColor,
    MaskXScale,
    AdditiveUvColor
}
