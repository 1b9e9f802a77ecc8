using UnityEngine;

/// <summary>
/// Loads hero art onto a texture (a blank texture named after the art: the art is not shipped).
/// </summary>
public static class ArtResManager
{
    public static void LoadHeroImage(string spriteName, UITexture texture, bool makePixelPerfect)
    {
        texture.mainTexture = Resources.Load<Texture2D>(spriteName);
        if (makePixelPerfect)
        {
            texture.MakePixelPerfect();
        }
    }
}
