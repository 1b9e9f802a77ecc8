/*
 * A bag slot keeps two counts: TrickNumber, which is already in the bag, and TrickTempNumber,
 * which waits to be added. The add and subtract buttons change only the waiting count and report
 * its new value to the team apply page. A successful reply to the add request folds the waiting
 * count into the bag count. For example, with 3 in the bag, two add clicks show "+2", and success
 * leaves 5 and an empty "+" label.
 */
using System;
using SimpleJson;
using UnityEngine;

/// <summary>
/// Slot of the tactic bag: the tactic's sprite and name, its count in the bag and the count
/// waiting to be added ("+N").
/// </summary>
public class FactionBattleTrickItem : MonoBehaviour
{
    public UISprite trickSprite;
    public UILabel trickNameLabel;
    public UILabel trickNumberLabel;
    public UILabel trickTempNumberLabel;

    private int trickNumber;
    private int trickTempNumber;

    public int TrickPropId { get; set; }

    public string TrickPropName
    {
        set { trickNameLabel.text = value; }
    }

    public int TrickNumber
    {
        get { return trickNumber; }
        set
        {
            trickNumber = value;
            trickNumberLabel.text = value.ToString();
        }
    }

    public int TrickTempNumber
    {
        get { return trickTempNumber; }
        set
        {
            trickTempNumber = value;
            // Zero, or a value below zero, shows no "+" text.
            trickTempNumberLabel.text = value > 0 ? "+" + value : string.Empty;
        }
    }

    /// <summary>
    /// This does the same as Reset: it drops the waiting count without touching the bag count.
    /// </summary>
    public void InitAdjustNumberControl()
    {
        TrickTempNumber = 0;
    }

    public void Reset()
    {
        TrickTempNumber = 0;
    }

    public void AddOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        TrickTempNumber++;
        // The page is given only this slot's waiting count, not a total.
        FactionBattleUI.instance.teamApplyPage.FactionBattleTrickPropCountChange(TrickTempNumber);
    }

    public void SubOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        // This check keeps the waiting count from going below 0, and a click at 0 sends no update.
        if (TrickTempNumber > 0)
        {
            TrickTempNumber--;
            FactionBattleUI.instance.teamApplyPage.FactionBattleTrickPropCountChange(TrickTempNumber);
        }
    }

    public void AddFactionBattleTrickBagFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(string.Format("AddFactionBattleTrickBagFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            // The bag count must take the waiting count before it is zeroed, or nothing would be
            // added. On failure the waiting count stays for another try.
            TrickNumber += TrickTempNumber;
            TrickTempNumber = 0;
        }
    }
}
