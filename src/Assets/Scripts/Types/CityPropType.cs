// Global namespace, like its users CityProp and CityPropModel, which name it without a using.
// The kind of a city prop prefab (ThemeResourceManager's props by type). No caller names a kind:
// the value comes from the prop prefabs and the level data.
public enum CityPropType
{
}
