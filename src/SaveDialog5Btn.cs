using System;
using UnityEngine;

/// <summary>
/// Dialog with five choice buttons, the selected one pressed. A click presses the clicked button
/// (its Tag holds its number, 1 to 5) and hands the number to the callback; the caller closes it.
/// </summary>
public class SaveDialog5Btn : MonoBehaviour
{
    public UILabel titleLabel;
    public UIButtonState button1;
    public UIButtonState button2;
    public UIButtonState button3;
    public UIButtonState button4;
    public UIButtonState button5;

    private Action<int> callback;

    public bool IsVisible
    {
        get { return gameObject.activeSelf; }
    }

    public void Show(string title, string[] buttonTexts, Action<int> onBtn, int selectedBtn)
    {
        titleLabel.text = title;
        UIButtonState[] buttons = { button1, button2, button3, button4, button5 };
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].GetComponent<UILabel>().text = buttonTexts[i];
        }
        callback = onBtn;
        Press(selectedBtn);
        gameObject.SetActive(true);
    }

    public void ButtonOnClick(GameObject obj)
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        int btnId = obj.GetComponent<Tag>().intValue;
        Press(btnId);
        if (callback != null)
        {
            callback(btnId);
        }
    }

    private void Press(int btnId)
    {
        UIButtonState[] buttons = { button1, button2, button3, button4, button5 };
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].Press = i + 1 == btnId;
        }
    }
}
