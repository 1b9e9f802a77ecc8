/*
 * Lets the player pick how many march tokens to spend on one troop and shows the arrival time that
 * count would give. Call Refresh with the troop before any click, because every count change asks
 * that troop for the new arrival time. The token total is read again from the player's props each
 * time it is used. Confirm and cancel both hide the dialog and pass true or false to the callback.
 * The caller reads useCount itself.
 */
using System;
using UnityEngine;

/// <summary>
/// Speeds up a marching troop with march tokens: the count to use (1 to the tokens owned) and the
/// arrival it would give. Confirm and cancel close it and answer the callback.
/// </summary>
public class SpeedUpDialog : MonoBehaviour
{
    public UILabel countLabel;
    public UILabel arriveTimeLabel;

    public int useCount;

    private AttackCityArmyItem armyItem;
    private Action<bool> confirmCallback;

    private int TokenCount
    {
        get { return GameSystem.Props[PropId.MovingAccelerationProp].PropCount; }
    }

    public void Refresh(AttackCityArmyItem item)
    {
        armyItem = item;
        // With no tokens the count starts at 0 and stays there. AddOnClick cannot raise it past 0,
        // and SubOnClick never lowers a count that is 1 or less.
        useCount = TokenCount > 0 ? 1 : 0;
        RefreshCount();
    }

    public void SetConfirmCallback(Action<bool> callback)
    {
        confirmCallback = callback;
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void AddOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        // The cap is the token count at the moment of the click. With 3 tokens, pressing add moves
        // the count 1, 2, 3 and then stops.
        if (useCount < TokenCount)
        {
            useCount++;
            RefreshCount();
        }
    }

    public void SubOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        if (useCount > 1)
        {
            useCount--;
            RefreshCount();
        }
    }

    public void ConfirmOnClick()
    {
        Answer(true);
    }

    public void CancelOnClick()
    {
        Answer(false);
    }

    private void RefreshCount()
    {
        bool arrived;
        countLabel.text = string.Format("{0}/{1}", useCount, TokenCount);
        // The arrived flag is not used. The label shows only the time text returned for the chosen
        // count.
        arriveTimeLabel.text = armyItem.ExpectArriveTime(useCount, out arrived);
    }

    private void Answer(bool confirm)
    {
        gameObject.SetActive(false);
        if (confirmCallback != null)
        {
            confirmCallback(confirm);
        }
    }
}
