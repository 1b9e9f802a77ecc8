using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives a page's sprites their atlas while the page is shown. The art is not shipped, so the
/// atlas is a blank one on the page, ready at once.
/// </summary>
public class DynamicAtlasProvider
{
    public static DynamicAtlasProvider Instance = new DynamicAtlasProvider();

    private Dictionary<GameObject, UISprite[]> pages = new Dictionary<GameObject, UISprite[]>();

    public void ProvideAtlasForPage(DynamicAtlasEnum atlasName, GameObject page, UISprite[] sprites, Action onLoaded)
    {
        UIAtlas atlas = page.GetComponent<UIAtlas>();
        atlas.name = atlasName.ToString();
        foreach (UISprite sprite in sprites)
        {
            sprite.atlas = atlas;
        }
        pages[page] = sprites;
        onLoaded();
    }

    public void CancelProvideAtlasForPage(DynamicAtlasEnum atlasName, GameObject page)
    {
        UISprite[] sprites;
        if (pages.TryGetValue(page, out sprites))
        {
            foreach (UISprite sprite in sprites)
            {
                sprite.atlas = null;
            }
            pages.Remove(page);
        }
    }
}
