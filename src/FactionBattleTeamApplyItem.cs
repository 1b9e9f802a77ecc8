/*
 * Shows one player row in a faction battle team list. A click on agree sends the row's uid to the
 * server. On a successful reply, Event_AgreeApply is raised with that uid so the list's owner can
 * update itself. Revived and InspireTotal are write-only setters that change only their sprite or
 * label.
 */
using System;
using SimpleJson;
using UnityEngine;

/// <summary>
/// Row of a faction battle team list: an apply (with the agree button) or a team member (dead
/// mask, revive button showing whether the member was revived, tactic inspiration).
/// </summary>
public class FactionBattleTeamApplyItem : MonoBehaviour
{
    /// <summary>
    /// The event is raised only after a successful agree reply, and only if something has
    /// subscribed.
    /// </summary>
    public Action<string> Event_AgreeApply;

    public GameObject buttonAgree;
    public GameObject buttonRevive;
    public GameObject headMask;
    public UILabel playerNameLabel;
    public UILabel powerLabel;
    public UILabel trickInspireTotalLabel;
    public UILabel trickUpLabel;
    public HeadIconForScaleItem headIconItem;

    /// <summary>
    /// Set uid before the agree button can be clicked, because it is both sent in the request and
    /// handed back through the event.
    /// </summary>
    public string uid;
    public int serverId;
    public string playerName;
    public int power;

    public bool Revived
    {
        // An empty sprite name blanks the button, so false shows no revived mark at all.
        set { buttonRevive.GetComponent<UISprite>().spriteName = value ? "fb_revived" : string.Empty; }
    }

    public int InspireTotal
    {
        set
        {
            trickInspireTotalLabel.text = value.ToString();
            // The label is only ever turned on here. Setting 0 still shows "0".
            trickInspireTotalLabel.gameObject.SetActive(true);
        }
    }

    public void ShowAgree(bool show)
    {
        buttonAgree.SetActive(show);
    }

    public void AgreeOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        NetworkManager.FactionTeamAgreeApply(uid, Player.WorldOrStateFactionBattle, FactionTeamAgreeApplyFinish);
    }

    private void FactionTeamAgreeApplyFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(string.Format("FactionTeamAgreeApplyFinish --------------- with code:{0} data:{1}", code, data));
        // A failed reply only logs the code. The row stays as it is and the apply is not removed.
        if (NetworkManager.CODE_OK == code && Event_AgreeApply != null)
        {
            Event_AgreeApply(uid);
        }
    }
}
