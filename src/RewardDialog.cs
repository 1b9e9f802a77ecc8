using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the items received, one line each, under a title; its button closes it.
/// </summary>
public class RewardDialog : MonoBehaviour
{
    public UILabel titleLabel;
    public UILabel buttonLabel;
    public UILabel itemsLabel;

    public void Show(string title, string button, List<RewardItem> items)
    {
        titleLabel.text = title;
        buttonLabel.text = button;
        string text = string.Empty;
        foreach (RewardItem item in items)
        {
            text = string.Format("{0}{1} x{2}\n", text, item.NameText, item.num);
        }
        itemsLabel.text = text;
        gameObject.SetActive(true);
    }

    public void CloseOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        gameObject.SetActive(false);
    }
}
