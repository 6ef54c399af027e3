namespace Types
{
    // The visual theme of a level (BlockData.Theme, GameLightManager.Theme, ThemeManager.SetTheme). No caller names
    // a theme: the value comes from the scene/level data and names the "Themes/{theme}/" resource folder.
    public enum ThemeType
    {
        City // the theme of the level data in Resources (Themes/City/)
    }
}
