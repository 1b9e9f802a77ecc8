using UnityEngine;

/// <summary>
/// A player's or hero's head icon.
/// </summary>
public class HeadIconForScaleItem : MonoBehaviour
{
    public UISprite headSprite;

    private int headIconId;

    public int HeadIconId
    {
        get { return headIconId; }
        set
        {
            headIconId = value;
            headSprite.spriteName = string.Format("head_icon_{0}", value);
        }
    }
}
