using System;
using UnityEngine;

/// <summary>
/// Message dialog of UISystem.ShowDialog, ShowAddTrickBagDialog and the help tips, shown under the
/// given parent (UISystem, or the anchor of a one-time tip). Yes shows only the yes button,
/// YesNo both, NoButton none (a click on the mask, NoOnClick, closes it). Each button closes the
/// dialog and then hands its answer to the callback.
/// </summary>
public class ConfirmDialog : MonoBehaviour
{
    public UILabel titleLabel;
    public UILabel textLabel;
    public UISprite xiaoChanSprite;
    public GameObject buttonYes;
    public GameObject buttonNo;

    private Action<bool> callback;

    public void Show(string text, string title, ConfirmStyle style, XiaoChanStyle xiaoChanStyle, Action<bool> cb, Transform parent)
    {
        transform.parent = parent;
        transform.localPosition = Vector3.zero;
        textLabel.text = text;
        titleLabel.text = title;
        xiaoChanSprite.spriteName = string.Format("xiaochan_{0}", xiaoChanStyle);
        buttonYes.SetActive(style != ConfirmStyle.NoButton);
        buttonNo.SetActive(style == ConfirmStyle.YesNo);
        callback = cb;
        gameObject.SetActive(true);
    }

    public void YesOnClick()
    {
        Close(true);
    }

    public void NoOnClick()
    {
        Close(false);
    }

    // The dialog closes before the callback runs, so the callback may open it again.
    private void Close(bool result)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        gameObject.SetActive(false);
        Action<bool> cb = callback;
        callback = null;
        if (cb != null)
        {
            cb(result);
        }
    }
}
