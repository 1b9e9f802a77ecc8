using SimpleJson;

/// <summary>
/// The game's texts, from the text table data/text.json; a missing key shows as itself.
/// </summary>
public static class TextManager
{
    private static JsonObject texts;

    public static string GetText(string key)
    {
        if (texts == null)
        {
            texts = DataManager.ReadJson("text") as JsonObject;
        }
        object text;
        return texts.TryGetValue(key, out text) ? text.ToString() : key;
    }
}
