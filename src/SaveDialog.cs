using System;
using UnityEngine;

/// <summary>
/// Save / cancel bar for an unsaved change. Both buttons close it and answer the callback.
/// </summary>
public class SaveDialog : MonoBehaviour
{
    public Action<bool> callback;

    public bool IsVisible
    {
        get { return gameObject.activeSelf; }
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    public void SaveOnClick()
    {
        Answer(true);
    }

    public void CancelOnClick()
    {
        Answer(false);
    }

    private void Answer(bool save)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        Show(false);
        if (callback != null)
        {
            callback(save);
        }
    }
}
