/// <summary>
/// Passes a text key to TextManager.
/// </summary>
public static class LocalizationTool
{
    public static string GetText(string key)
    {
        return TextManager.GetText(key);
    }
}
