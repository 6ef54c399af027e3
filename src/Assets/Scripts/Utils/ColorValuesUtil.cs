using UnityEngine;

// Global namespace, as its callers name it (no own namespace is seen by all of them).
// Shared colors of the armory and store buttons. The scripts do not hold the art's exact values; these are plain
// ones: white for normal, grey for locked or inactive, blue for a progress bar, green for one that can upgrade.
public static class ColorValuesUtil
{
    public static readonly Color _defaultColor = Color.white;
    public static readonly Color _LockedColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    public static readonly Color _inactiveButtonTextColor = new Color(0.6f, 0.6f, 0.6f, 1f);
    public static readonly Color _progressBarDefaultColor = new Color(0.2f, 0.6f, 1f, 1f);
    public static readonly Color _progressBarBgDefaultColor = new Color(0.1f, 0.3f, 0.5f, 1f);
    public static readonly Color _progressBarUpgradeColor = new Color(0.3f, 0.85f, 0.3f, 1f);
    public static readonly Color _progressBarBgUpgradeColor = new Color(0.15f, 0.42f, 0.15f, 1f);
}
