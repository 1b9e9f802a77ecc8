/*
 * Renders one army row of the attack-city screen in one of three modes and reports clicks on it.
 * SetRecallInfoContent fills a recall row from a troop, its leading hero and its fight force.
 * SetSendInfoContent fills another player's marching army and, in the declare-and-send phase,
 * chooses which of the speed-up, adjust-position and attack buttons or a protection notice to
 * show. SetMyArmyInfoContent fills the player's own army as a selectable entry. Update calls
 * CheckArrived each frame to count down to arrival and then show the battle order, and the button
 * handlers play a click sound and raise the Event_ actions or call attackCityUI.
 */
using UnityEngine;
using System;
using SLGSanGuo.DataClass;

public class AttackCityArmyItem : MonoBehaviour
{
    public Action<AttackCityArmyItem> Event_AdjustPosOnClick;
    public Action<AttackCityArmyItem> Event_HeadIconOnClick;
    public Action<AttackCityArmyItem> Event_SpeedUpButtonOnClick;

    public HeadIconForScaleItem playerIconItem;
    public UILabel playerNameLabel;
    public UILabel fightForceLabel;
    public UILabel arriveTimeLabel;
    public GameObject buttonSpeedUp;
    public GameObject buttonAdjustPos;
    public GameObject buttonAttackHim;
    public UILabel protectedLabel;

    public UIButtonState selectButton;
    public GameObject blueBG;
    public GameObject redBG;
    public GameObject outlineSprite;

    public GameObject sendInfo;
    public GameObject recallInfo;

    public UILabel leaderNameLabel;    
    public UILabel recallFightForceLabel;

    public UIButtonStateEx buttonState;

    public Transform playerNameTransform;
    public Transform fightForceTransform;
    public UISprite fightForceBackgroundSprite;


    //SendInfo
    private bool isSendArmy = false;
    /// <summary>
    /// Battle position, shown in place of the countdown once the army has arrived.
    /// </summary>
    private int order;
    private int serverId;
    private int peerUid;
    private int troopId;
    private int fightForce;
    /// <summary>
    /// Arrival time in milliseconds, compared with server seconds times 1000 in CheckArrived and
    /// ExpectArriveTime.
    /// </summary>
    private long arriveTimeStamp;
    private string familyName;
    private string mPlayerName;
    private int mIconId;
    /// <summary>
    /// Latched to true by CheckArrived; the fill methods reset it to false so that a reused row is
    /// recomputed.
    /// </summary>
    private bool arrived;
    private bool mIsAttackArmy;

    public int Order { get { return order; } }
    public int ServerId { get { return serverId; } }
    public int PeerUid { get { return peerUid; } }
    public int TroopId { get { return troopId; } }
    public string PlayerName { get { return mPlayerName; } }
    public int IconId { get { return mIconId; } }
    public long ArriveTimeStamp { get { return arriveTimeStamp; } }
    public string FamilyName { get { return familyName; } }
    public int FightForce { get { return fightForce; } }

    public bool IsSendArmy
    {
        get
        {
            return isSendArmy;
        }
        set
        {
            isSendArmy = value;
        }
    }

    public bool IsAttackArmy { 
        get
        {
            return mIsAttackArmy;
        }
    }


    public void SetRecallInfoContent(int _troopId, int firstHeroId, int _fightForce)
    {
        IsSendArmy = false;
        sendInfo.SetActive(false);
        recallInfo.SetActive(true);
        outlineSprite.SetActive(true);
        redBG.SetActive(false);
        blueBG.SetActive(true);
        troopId = _troopId;
        fightForce = _fightForce;
        string soldierName = TextManager.GetText("population_soldier");
        // A first hero id of 0 means no hero leads, so the leader reads as the plain soldier text.
        if(firstHeroId != 0)
        {
            soldierName = GameSystem.Heros[(HeroId)firstHeroId].NameText;
        }
        leaderNameLabel.text = string.Format("{0}:{1}", TextManager.GetText("leader"), soldierName);
        recallFightForceLabel.text = string.Format("{0}: {1}", TextManager.GetText("army_force"), fightForce);
        // Offsets the hero id by 20000 to get its head icon: hero 15 gives icon 20015, and no hero
        // gives 20000.
        playerIconItem.HeadIconId = 20000 + firstHeroId;
    }

    public void SetSendInfoContent(int _order, int _serverId, int _peerUid, int _troopId, string playerName, int iconId, int _fightForce, long timeStamp, string _familyName, bool isAttackArmy, long pProtect)
    {
        IsSendArmy = true;
        sendInfo.SetActive(true);
        recallInfo.SetActive(false);

        // Rows for other players hide the select button, keep the name visible and put the fight
        // force label in its own slot.
        selectButton.gameObject.SetActive(false);
        playerNameLabel.gameObject.SetActive(true);
        fightForceBackgroundSprite.gameObject.SetActive(true);
        fightForceLabel.transform.localPosition = fightForceTransform.localPosition;


        order = _order;
        serverId = _serverId;
        peerUid = _peerUid;
        troopId = _troopId;
        fightForce = _fightForce;
        arriveTimeStamp = timeStamp;
        familyName = _familyName;
        playerNameLabel.text = playerName;
        mPlayerName = playerName;
        playerIconItem.HeadIconId = iconId;
        mIconId = iconId;
        arriveTimeLabel.text = timeStamp.ToString();
        fightForceLabel.text = string.Format("{0}: {1}", TextManager.GetText("army_force"), fightForce);
        mIsAttackArmy = isAttackArmy;
        if(isAttackArmy)
        {
            redBG.SetActive(true);
            blueBG.SetActive(false);
        }
        else
        {
            redBG.SetActive(false);
            blueBG.SetActive(true);
        }

        buttonState.Press = false;
        // The outline marks rows that belong to the local player.
        outlineSprite.SetActive(peerUid == Player.UID);
        // Reset before CheckArrived so the label and the arrived flag are rebuilt from this row's
        // timestamp and not from a previous one.
        arrived = false;
        CheckArrived();
        // All action buttons start hidden and come back on only in the declare-and-send phase
        // below. The choice uses the arrival state at this moment; later CheckArrived calls from
        // Update change only the label.
        buttonAdjustPos.SetActive(false);
        buttonSpeedUp.SetActive(false);
        buttonAttackHim.SetActive(false);
        protectedLabel.gameObject.SetActive(false);
        if (UISystem.Instance.attackCityUI.AttackCityState == AttackCityState.DeclareAndSendArmy)
        {
            if(peerUid == Player.UID)
            {
                if(arrived)
                {
                    // Repositioning is offered only when the player's family owns the chosen city.
                    if(Player.Family != null && Player.Family.OwnCityList.Contains(UISystem.Instance.attackCityUI.ChosenCityNo))
                    {
                        buttonAdjustPos.SetActive(true);
                    }
                    
                }
                else
                {
                    buttonSpeedUp.SetActive(true);
                }
            }

            // Enemy rows show an attack button once the protection time has passed, and otherwise
            // show the protection time that remains.
            if (Player.CheckRelationship(peerUid) == RelationshipType.enemy)
            {
                if (pProtect < GameSystem.GetCurrentServerTimeLong())
                {
                    buttonAttackHim.SetActive(true);
                }
                else
                {
                    // pProtect and server time are both in milliseconds here, and the remainder is
                    // rounded up to whole minutes: 90,001 ms is about 1.5 minutes and shows as 2.
                    TimeSpan span = TimeSpan.FromMilliseconds(pProtect - GameSystem.GetCurrentServerTimeLong());
                    protectedLabel.gameObject.SetActive(true);
                    protectedLabel.text = string.Format(
                        LocalizationTool.GetText("in_pre_attack_city_protect_"),
                        Mathf.CeilToInt(Convert.ToSingle(span.TotalMinutes)) + LocalizationTool.GetText("minute")
                    );
                }
            }
        }
    }

    public void SetMyArmyInfoContent(int _order, int _serverId, int _peerUid, int _troopId, string playerName, int iconId, int _fightForce, long timeStamp, string _familyName, bool isAttackArmy)
    {
        IsSendArmy = true;
        sendInfo.SetActive(true);
        recallInfo.SetActive(false);

        // The player's own rows show the select button instead of the name, move the fight force
        // label into the name slot and offer no action buttons.
        selectButton.gameObject.SetActive(true);
        playerNameLabel.gameObject.SetActive(false);
        fightForceBackgroundSprite.gameObject.SetActive(false);
        fightForceLabel.transform.localPosition = playerNameTransform.localPosition;


        order = _order;
        serverId = _serverId;
        peerUid = _peerUid;
        troopId = _troopId;
        fightForce = _fightForce;
        arriveTimeStamp = timeStamp;
        familyName = _familyName;
        playerNameLabel.text = playerName;
        mPlayerName = playerName;
        playerIconItem.HeadIconId = iconId;
        mIconId = iconId;
        arriveTimeLabel.text = timeStamp.ToString();
        fightForceLabel.text = string.Format("{0}: {1}", TextManager.GetText("army_force"), fightForce);
        mIsAttackArmy = isAttackArmy;
        if(isAttackArmy)
        {
            redBG.SetActive(true);
            blueBG.SetActive(false);
        }
        else
        {
            redBG.SetActive(false);
            blueBG.SetActive(true);
        }

        buttonState.Press = false;
        outlineSprite.SetActive(peerUid == Player.UID);
        arrived = false;
        CheckArrived();
        buttonAdjustPos.SetActive(false);
        buttonSpeedUp.SetActive(false);
        buttonAttackHim.SetActive(false);
        protectedLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns whether the army has arrived and refreshes the time label while it travels; once
    /// arrived is true, the label is left as it is.
    /// </summary>
    public bool CheckArrived()
    {
        if(!arrived)
        {
            // Outside the declare-and-send phase, every army counts as arrived and shows its
            // battle order.
            if (UISystem.Instance.attackCityUI.AttackCityState != AttackCityState.DeclareAndSendArmy)
            {
                arrived = true;
                arriveTimeLabel.text = string.Format(TextManager.GetText("battle_order"), order);
                return arrived;
            }

            // Remaining travel time in ms. Arriving at 1,000,000 with a server time of 990 s
            // leaves 10,000 ms and shows a countdown; zero or less switches to the battle order.
            long timeSpan = arriveTimeStamp - (long)(GameSystem.GetCurrentServerTime() * 1000);
            if (timeSpan > 0)
            {
                arriveTimeLabel.text = string.Format(TextManager.GetText("arrive_time"), CommonTools.TimeToFormat2(timeSpan, false, true));
            }
            else
            {
                arrived = true;
                arriveTimeLabel.text = string.Format(TextManager.GetText("battle_order"), order);
            }
        }
        return arrived;
    }


    /// <summary>
    /// Previews the arrival time if a given number of speed-up items were used, without changing
    /// any state; the out parameter is separate from the arrived field.
    /// </summary>
    public string ExpectArriveTime(int useSpeedUpItemCount, out bool arrived)
    {
        PropData itemSpeed = DataManager.GetPropData((int)PropId.MovingAccelerationProp);
        
        // Each item cuts its Value in seconds. With 300,000 ms left, a value of 60 and 3 items,
        // 120,000 ms remain; 5 items reach zero and the army arrives immediately.
        long timeSpan = arriveTimeStamp - (long)(GameSystem.GetCurrentServerTime() * 1000) - itemSpeed.Value * useSpeedUpItemCount * 1000;
        if(timeSpan > 0)
        {
            arrived = false;
            return CommonTools.TimeToFormat2(timeSpan, false, true);
        }
        arrived = true;
        return TextManager.GetText("immediately_arrive");
    }

    public void Update()
    {
        // Polls every frame so the countdown keeps ticking until arrival.
        if(gameObject.activeSelf)
        {
            CheckArrived();
        }
    }


    public void SetAdjustPosButtonState(bool press)
    {
        buttonState.Press = press;
    }


    public void AdjustPosOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        // Toggled before the event fires, so handlers read the new pressed state.
        buttonState.Press = !buttonState.Press;
        if(Event_AdjustPosOnClick != null)
        {
            Event_AdjustPosOnClick(this);
        }
    }

    public void HeadIconOnClick() 
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        if(Event_HeadIconOnClick != null)
        {
            Event_HeadIconOnClick(this);
        }
    }


    public void SpeedUpButtonOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        if(Event_SpeedUpButtonOnClick != null)
        {
            Event_SpeedUpButtonOnClick(this);
        }
    }

    public void ButtonAttackHimOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        UISystem.Instance.attackCityUI.ShowPreAttackCityDetail(this);
    }

    public void ButtonSelectOnClick()
    {
        SelectAnimation();
        UISystem.Instance.attackCityUI.preAttackCityDetailContent.SetCurrentSelectedItem(this);
    }


    /// <summary>
    /// Snaps the scale down to 0.77 and then tweens it up to 0.8 over 0.18 s, a small pop that ends
    /// at 0.8.
    /// </summary>
    void SelectAnimation()
    {
        transform.localScale = new Vector3(0.77f, 0.77f, 0.77f);
        TweenScale.Begin(gameObject, 0.18f, new Vector3(0.8f, 0.8f, 0.8f));
    }

}
