/*
 * Builds the attack-city ranking text from AcRankingList and KoRankingData, which callers fill
 * before RefreshForACRankingData, and tells listeners when the page closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Attack-city ranking page: one line per ranked player and the final-blow line (empty when no
/// one dealt it). Closing it raises Event_RankPageClose.
/// </summary>
public class RankingUI : BaseUI
{
    public Action Event_RankPageClose;

    public UILabel rankListLabel;
    public UILabel koRankingLabel;

    public List<ACRankingData> AcRankingList { get; } = new List<ACRankingData>();
    public ACRankingData KoRankingData { get; } = new ACRankingData();

    public void RefreshForACRankingData()
    {
        string text = string.Empty;
        foreach (ACRankingData data in AcRankingList)
        {
            // Each line reads rank, server id, the server_short text, name and kills; for rank 1
            // on server 3 with 12 kills it starts "1. 3", then the server text.
            text = string.Format("{0}{1}. {2}{3} {4} {5}\n", text, data.ranking, data.serverid, TextManager.GetText("server_short"), data.playerName, data.nkill);
        }
        rankListLabel.text = text;
        // A koUid of 0 marks no final blow.
        koRankingLabel.text = KoRankingData.koUid == 0 ? string.Empty : string.Format("{0}{1} {2} {3}", KoRankingData.serverid, TextManager.GetText("server_short"), KoRankingData.playerName, KoRankingData.nkill);
    }

    public void CloseOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        SetPageVisible(false);
        // Listeners run after the page is already hidden.
        if (Event_RankPageClose != null)
        {
            Event_RankPageClose();
        }
    }
}
