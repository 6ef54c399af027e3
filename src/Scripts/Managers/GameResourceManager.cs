namespace Assets.Scripts.Managers
{
    using Assets.Scripts.Abilities;
    using Assets.Scripts.Types;
    using Assets.Scripts.UI.MiniMap;
    using Assets.Scripts.Units;
    using Assets.Scripts.Utils;
    using Assets.Scripts.Weapons;

    /// <summary>
    /// Static class that stores helper methods to manage and optimize our resource fetching.
    /// Gives the ability to access resources when we need to choose one dynamically.
    /// Also contains a list of all important resources (like prefabs) currently used in the game.
    /// NOTE: currently regular resources like TXS files or the effect decals aren't stored here. Due to the nature of
    /// the concrete classes that use them and their variety of implementations it is impractical to make them uniform,
    /// This might change in the future.
    /// </summary>
    public static class GameResourceManager
    {
        /// <summary>
        /// Intentionally empty. The resource managers are created by the static field initializers
        /// below, not here.
        /// </summary>
        public static void Init() { }

        //special cases: We have *very rare*  access to resources from outside the class so it is implemented in the following way
        #region ResourceManagers
        public static readonly ResourceManager<AbilityType, BaseAbility> AbilityResourceManager = new ResourceManager<AbilityType, BaseAbility>("Abilities");
        /// <summary>
        /// Each manager pairs an enum key type with its own path string. Normal and high-poly
        /// models use separate paths, so both can exist for the same AbilityType or UnitType.
        /// </summary>
        public static readonly ResourceManager<AbilityType, BaseAbilityModel> AbilityModelResourceManager = new ResourceManager<AbilityType, BaseAbilityModel>("AbilityModels");
        public static readonly ResourceManager<AbilityType, BaseAbilityModel> HighPolyAbilityModelResourceManager = new ResourceManager<AbilityType, BaseAbilityModel>("HighPolyAbilityModels");

        /// <summary>
        /// The same split applies to units: UnitType keys the unit itself, its model and its
        /// high-poly model under three different paths.
        /// </summary>
        public static readonly ResourceManager<UnitType, BaseUnit> UnitResourceManager = new ResourceManager<UnitType, BaseUnit>("Units");
        public static readonly ResourceManager<UnitType, BaseUnitModel> UnitModelResourceManager = new ResourceManager<UnitType, BaseUnitModel>("UnitModels");
        public static readonly ResourceManager<UnitType, BaseUnitModel> HighPolyUnitModelResourceManager = new ResourceManager<UnitType, BaseUnitModel>("HighPolyUnitModels");

        /// <summary>
        /// This path has a subfolder, unlike the others.
        /// </summary>
        public static readonly ResourceManager<MiniMapUnitType, MiniMapBaseIndicator> MiniMapIndicatorsResourceManager = new ResourceManager<MiniMapUnitType, MiniMapBaseIndicator>("UI/MiniMap");

        /// <summary>
        /// These fields are readonly. Each manager is built once per application run, and the
        /// references are never replaced.
        /// </summary>
        public static readonly ResourceManager<SpawnableType, BaseSpawnable> SpawnablesResourceManager = new ResourceManager<SpawnableType, BaseSpawnable>("Spawnables");
        #endregion
    }
}
