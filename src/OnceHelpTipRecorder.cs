using UnityEngine;

/// <summary>
/// Remembers, in PlayerPrefs, which one-time help tips have been shown.
/// </summary>
public static class OnceHelpTipRecorder
{
    public static bool LoadShowState(OnceHelpTipKey key)
    {
        return PlayerPrefs.GetInt("once_help_tip_" + key, 0) == 1;
    }

    public static void SaveShowState(OnceHelpTipKey key, bool shown)
    {
        PlayerPrefs.SetInt("once_help_tip_" + key, shown ? 1 : 0);
    }
}
