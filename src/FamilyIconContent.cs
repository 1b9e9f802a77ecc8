using UnityEngine;

/// <summary>
/// A family's emblem: icon and outline sprites and the emblem's character.
/// </summary>
public class FamilyIconContent : MonoBehaviour
{
    public UISprite iconSprite;
    public UISprite outlineSprite;
    public UILabel iconLabel;

    public void Reset(int icon, int outline, string iconStr)
    {
        iconSprite.spriteName = string.Format("family_icon_{0}", icon);
        outlineSprite.spriteName = string.Format("family_outline_{0}", outline);
        iconLabel.text = iconStr;
    }
}
