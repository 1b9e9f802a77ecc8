/*
 * This Unity panel shows one of three lists in a shared team grid or log grid: pending troop
 * applications, the player's own troop members, or the troop's PK battle logs. It also has a
 * separate trick-bag panel. The applications and PK-log views are paged. Each keeps a zero-based
 * page index, asks NetworkManager for that page, and rebuilds its rows and the "page/pages"
 * counter in the response callback. The previous and next buttons use applyPageState to pick which
 * index and request to use. Troop rows and trick rows are pooled: removed rows are queued and
 * moved under the recycle transform, and the Add methods take from the queue before instantiating.
 * Init must run first, because it loads the prefabs that the Add methods instantiate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

public class FactionBattleTeamApplyPage : MonoBehaviour
{
    public UIScrollView teamListScrollView;
    public UIGrid teamList;

    public UIGrid fbTrickSummaryGrid;
    public UIScrollView fbTrickSummaryScrollView;
    public GameObject fbTrickBagListPanel;

    public Transform recycle;
	public UILabel titleLabel;
    public UIGrid myTroopPKLogList;
    public UIScrollView myPKLogListScrollView;
	public GameObject pattern2;
	public GameObject pageSwitcher;
    public UILabel countLabel;
    public UISprite backgroundSprite3;
    public GameObject trickHelpButton;

    /// <summary>
    /// Loaded once in Init from Resources and used by AddFactionTrickItem when no recycled trick
    /// row is queued.
    /// </summary>
    private GameObject fbTrickItemPrefab;
    private GameObject factionBattleTeamApplyPrefab;
    /// <summary>
    /// Zero-based PK-log page index; the counter label shows it plus one.
    /// </summary>
    private int currentPKLogIndex = 0;
    /// <summary>
    /// Starts at 10, but each successful PK-log response overwrites it with the server's pageSize.
    /// It is paired with myPKLogSize to bound the next button.
    /// </summary>
    private int pkLogCntPerPage = 10;
    private int myPKLogSize = 0;

    /// <summary>
    /// Zero-based application page index. Its page size and total below are also replaced by each
    /// successful response.
    /// </summary>
    private int currentApplyIndex = 0;
    private int applyItemCntPerPage = 10;
    private int applySize = 0;

    /// <summary>
    /// Decides which paging the previous and next buttons drive. In the MyTeam state both buttons
    /// only play the click sound.
    /// </summary>
    private ApplyPageState applyPageState;

    private int trickPropTypeNum = 0;
    /// <summary>
    /// Rows currently parented under teamList. A removed row leaves this list and enters
    /// recycledTroopItemQueue, so a row is in only one of the two at a time.
    /// </summary>
    private List<FactionBattleTeamApplyItem> teamItemList = new List<FactionBattleTeamApplyItem>(10);
    private List<FactionBattleTrickItem> trickPropItemList = new List<FactionBattleTrickItem>(10);
    private Queue<FactionBattleTeamApplyItem> recycledTroopItemQueue = new Queue<FactionBattleTeamApplyItem>(10);
    private Queue<FactionBattleTrickItem> recycledTrickItemQueue = new Queue<FactionBattleTrickItem>(10);


    public List<FactionBattleTeamApplyItem> TeamItemList
    {
        get { return teamItemList; }
    }

    public List<FactionBattleTrickItem> TrickPropItemList
    {
        get { return trickPropItemList; }
    }

    void Start()
    {
    }
	
    /// <summary>
    /// The null checks mean repeated calls load each prefab only once. The page starts hidden until
    /// one of the Show methods activates it.
    /// </summary>
    public void Init()
    {
        if (factionBattleTeamApplyPrefab == null)
        {
            factionBattleTeamApplyPrefab = Resources.Load("Prefab/FactionBattleTeamApplyItem") as GameObject;
        }

        if (fbTrickItemPrefab == null)
        {
            fbTrickItemPrefab = Resources.Load("Prefab/FactionBattleTrickItem") as GameObject;
        }

		gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets the page to 0 and clears all rows before the request. Until
    /// FactionTeamApplyListFinish runs, the grid stays empty and the counter keeps whatever it
    /// showed before.
    /// </summary>
    public void ShowTeamApply()
    {
        currentApplyIndex = 0;
		applyPageState = ApplyPageState.Applys;
		titleLabel.text = TextManager.GetText("fb_my_troop_applys");

		pageSwitcher.SetActive(true);
		pattern2.SetActive(false);
		gameObject.SetActive(true);

        fbTrickBagListPanel.SetActive(false);
        ResetBackGroundSize();

		RemoveAllFactionBattleTeamApplyItems();
        RemoveAllFactionBattleTrickPropItems();
        FactionBattleUI.RemoveAllPKLogItems();

		NetworkManager.FactionTeamApplyList(currentApplyIndex, Player.WorldOrStateFactionBattle, FactionTeamApplyListFinish);
    }

	/// <summary>
	/// Built only from the locally held FBMyInfo.members, with no network request. It does not
	/// clear trick rows or hide the trick panel, so trick data can stay alongside the member rows.
	/// </summary>
	public void ShowMyTeam()
	{
        currentApplyIndex = 0;
		applyPageState = ApplyPageState.MyTeam;
		titleLabel.text = TextManager.GetText("fb_my_troop");

		pageSwitcher.SetActive(false);
		pattern2.SetActive(true);
		gameObject.SetActive(true);

		RemoveAllFactionBattleTeamApplyItems();
        FactionBattleUI.RemoveAllPKLogItems();
        
        // The argument 1 selects the taller background and shows the trick help button.
        ResetBackGroundSize(1);

		foreach (FactionBattleTeamMember member in FactionBattleUI.FBMyInfo.members)
		{
			FactionBattleTeamApplyItem applyItem = AddFactionBattleItem();

            // The revive button is set the same for every row; the revived mark is the row's own
            // member's.
            if (FactionBattleUI.instance.FctBattleMap.GetMapCell(FactionBattleUI.FBMyInfo.sitePosX, FactionBattleUI.FBMyInfo.sitePosY).strongholdType == 3)
            {
                applyItem.buttonRevive.SetActive(true);
            }
            else
            {
                applyItem.buttonRevive.SetActive(false);
            }
            applyItem.Revived = member.revive;

			applyItem.ShowAgree(false);
			applyItem.headMask.SetActive(!member.alive);
			applyItem.Event_AgreeApply = null;

			applyItem.uid = member.uid;
			applyItem.serverId = member.serverid;
			applyItem.playerName = member.nick;
            applyItem.playerNameLabel.text = string.Format("{0}{1} {2}", applyItem.serverId, TextManager.GetText("server_short"), member.nick);
            // A member with a serverid of 0 or less gets "???" as its power. The label's
            // visibility is not changed here, and power keeps whatever value the row already had.
            if (member.serverid > 0)
            {
			    applyItem.power = member.power;
                // Power is only shown during the Join phase. In other phases the label is hidden
                // and its text set to "???".
                if (FactionBattleUI.CurrentPhase == FactionBattlePhase.Join)
                {
                    applyItem.powerLabel.gameObject.SetActive(true);
                    applyItem.powerLabel.text = string.Format("{0}: {1}", TextManager.GetText("army_force"), member.power);
                }
                else
                {
                    applyItem.powerLabel.gameObject.SetActive(false);
                    applyItem.powerLabel.text = "???";
                }
            }
            else
            {
                applyItem.powerLabel.text = string.Format("{0}: {1}", TextManager.GetText("army_force"), "???");
            }
            
            applyItem.headIconItem.HeadIconId = member.icon;
		}

        teamList.Reposition();
        teamListScrollView.ResetPosition();
	}

    /// <summary>
    /// Only opens the panel and sends the request; the trick rows are created in
    /// GetFactionBattleTrickBagDataFinish.
    /// </summary>
    public void ShowMyTrick()
    {
        fbTrickBagListPanel.SetActive(true);
        NetworkManager.GetFactionBattleTrickBagData(Player.WorldOrStateFactionBattle, GetFactionBattleTrickBagDataFinish);
    }

    /// <summary>
    /// On CODE_OK it copies inspireTotal onto every team row, then adds one trick row per bag slot.
    /// It then sets each row's count from bagdata entries matched by propid. Other codes only log.
    /// </summary>
    public void GetFactionBattleTrickBagDataFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        string msg = Convert.ToString(data["msg"]);
        Debug.Log(string.Format("GetFactionTrickDataFinish  --------------- with code:{0} data:{1} msg{2}", code, data, msg));

        if (NetworkManager.CODE_OK == code)
        {
            JsonArray bagData = data["bagdata"] as JsonArray;
            int bagSize = Convert.ToInt32(data["bagsize"]);

            foreach (var member in FactionBattleUI.instance.teamApplyPage.TeamItemList)
            {
                member.InspireTotal = Convert.ToInt32(data["inspireTotal"]);
            }
            // Slot ids are 3000 plus a 1-based index, so a bagsize of 3 gives 3001, 3002 and 3003;
            // a bagsize of 0 adds none. Ids already shown are skipped inside AddFactionTrickItem.
            for (int i = 1; i <= bagSize; i++)
            {
                AddFactionTrickItem(3000 + i);
            }
            // Every bag entry is checked against each row. A match sets the count and clears the
            // temp count, and a non-match zeroes the count only while it is below 1. Example: with
            // bag [{3002,5},{3001,2}], row 3002 gets 5 from the first entry and keeps it on the
            // second, while row 3001 is zeroed by the first entry and then set to 2.
            foreach (var trickItem in trickPropItemList)
            {
                if (bagData.Count > 0)
                {
                    foreach (JsonObject propItem in bagData)
                    {
                        if (Convert.ToInt32(propItem["propid"]) == trickItem.TrickPropId)
                        {
                            trickItem.TrickNumber = 0;
                            trickItem.TrickNumber = Convert.ToInt32(propItem["num"]);
                            trickItem.TrickTempNumber = 0;

                        }
                        else if (trickItem.TrickNumber < 1)
                        {
                            trickItem.TrickNumber = 0;
                        }
                    }
                    fbTrickSummaryScrollView.ResetPosition();
                    fbTrickSummaryGrid.Reposition();
                }
                else
                {
                    trickItem.TrickNumber = 0;
                    trickItem.TrickTempNumber = 0;
                }
            }
            fbTrickSummaryGrid.Reposition();
            fbTrickSummaryScrollView.ResetPosition();
        }
    }

    /// <summary>
    /// Clears the rows and shows 0/0 before asking for page 0; FactionMyTroopPKLogListFinish fills
    /// the list.
    /// </summary>
    public void ShowMyPKLogs()
    {
        applyPageState = ApplyPageState.MyPKLogs;
        titleLabel.text = TextManager.GetText("fb_my_pk_logs");

        pageSwitcher.SetActive(true);
        pattern2.SetActive(false);
        gameObject.SetActive(true);

        fbTrickBagListPanel.SetActive(false);
        ResetBackGroundSize();

        RemoveAllFactionBattleTeamApplyItems();
        RemoveAllFactionBattleTrickPropItems();
        FactionBattleUI.RemoveAllPKLogItems();
        countLabel.text = string.Format("{0}/{1}", 0, 0);

        currentPKLogIndex = 0;

        NetworkManager.FactionMyTroopPkLogList(currentPKLogIndex, Player.WorldOrStateFactionBattle, FactionMyTroopPKLogListFinish);
    }

    /// <summary>
    /// 添加部队入口
    /// </summary>
    /// <returns></returns>
    public FactionBattleTeamApplyItem AddFactionBattleItem()
    {
        // Hides the trick labels and the revive button on both new and reused rows, so a reused
        // row does not keep the previous view's state; callers turn on what they need.
        FactionBattleTeamApplyItem troopItem;
        // A queued item is reused before a new child is instantiated.
        if (recycledTroopItemQueue.Count > 0)
        {
            troopItem = recycledTroopItemQueue.Dequeue();
            // A recycled row sits under the recycle transform and must be moved back under the
            // grid to be laid out.
            troopItem.transform.parent = teamList.transform;
        }
        else
        {
            GameObject item = NGUITools.AddChild(teamList.gameObject, factionBattleTeamApplyPrefab);
            troopItem = item.GetComponent<FactionBattleTeamApplyItem>();

        }
        troopItem.trickInspireTotalLabel.gameObject.SetActive(false);
        troopItem.trickUpLabel.gameObject.SetActive(false);
        troopItem.buttonRevive.SetActive(false);
        // The Contains check stops an item that is already listed from being added twice.
        if (!teamItemList.Contains(troopItem))
        {
            teamItemList.Add(troopItem);
        }
        return troopItem;
    }

    /// <summary>
    /// The break is required as well as convenient: teamItemList is changed inside the foreach, and
    /// continuing the loop would throw an InvalidOperationException.
    /// </summary>
    public void RemoveFactionBattleTeamApplyItem(string uid)
    {
        foreach (FactionBattleTeamApplyItem item in teamItemList)
        {
            if (item.uid == uid)
            {
                // The matching item leaves teamItemList for the recycle queue and the recycle
                // transform. Only the first item whose uid matches is handled.
                recycledTroopItemQueue.Enqueue(item);
                item.transform.parent = recycle;
                teamItemList.Remove(item);
                break;
            }
        }
    }

    /// <summary>
    /// Rows are only moved and queued, not deactivated or destroyed. The list is cleared after the
    /// loop because changing it during enumeration would throw.
    /// </summary>
    public void RemoveAllFactionBattleTeamApplyItems()
    {
        foreach (FactionBattleTeamApplyItem item in teamItemList)
        {
            recycledTroopItemQueue.Enqueue(item);
            item.transform.parent = recycle;
        }

        teamItemList.Clear();
    }

    /// <summary>
    /// The queued trick rows are taken again by AddFactionTrickItem before it instantiates any new
    /// ones.
    /// </summary>
    public void RemoveAllFactionBattleTrickPropItems()
    {
        foreach (FactionBattleTrickItem item in trickPropItemList)
        {
            recycledTrickItemQueue.Enqueue(item);
            item.transform.parent = recycle;
        }

        trickPropItemList.Clear();
    }

    /// <summary>
    /// Rows are cleared and the counter set to 0/0 before the code is checked, so a failed response
    /// leaves an empty list showing 0/0.
    /// </summary>
    public void FactionTeamApplyListFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(string.Format("FactionTeamApplyListFinish --------------- with code:{0} data:{1}", code, data));

        countLabel.text = string.Format("{0}/{1}", 0, 0);
        RemoveAllFactionBattleTeamApplyItems();
        RemoveAllFactionBattleTrickPropItems();
        if (NetworkManager.CODE_OK == code)
        {
            applyItemCntPerPage = Convert.ToInt32(data["pageSize"]);
            applySize = Convert.ToInt32(data["applySize"]);
            if (applySize > 0)
            {
                int pageCount = CommonTools.ComputePageCount(applySize, applyItemCntPerPage);
                // Example: on page index 0 with a computed count of 3, the label reads "1/3".
                countLabel.text = string.Format("{0}/{1}", currentApplyIndex + 1, pageCount);
            }
            else
            {
                countLabel.text = string.Format("{0}/{1}", 0, 0);
            }
            JsonArray applyList = data["data"] as JsonArray;
            foreach (JsonObject item in applyList)
            {
                FactionBattleTeamApplyItem applyItem = AddFactionBattleItem();

                applyItem.ShowAgree(true);
                // The handler is cleared before += so a reused row does not keep a handler from an
                // earlier fill and remove itself twice.
                applyItem.Event_AgreeApply = null;

                if (Player.WorldOrStateFactionBattle == 0)
                {
                    applyItem.uid = (item["uid"]).ToString();
                }
                else
                {
                    applyItem.uid = (item["uid"]).ToString();
                }
                applyItem.headIconItem.HeadIconId = Convert.ToInt32(item["icon"]);
                applyItem.serverId = Convert.ToInt32(item["serverid"]);
                applyItem.playerName = (item["nick"]).ToString();
                applyItem.playerNameLabel.text = string.Format("{0}{1} {2}", applyItem.serverId, TextManager.GetText("server_short"), applyItem.playerName);
                applyItem.power = Convert.ToInt32(item["power"]);
                applyItem.headMask.SetActive(false);
                if (FactionBattleUI.CurrentPhase == FactionBattlePhase.Join)
                {
                    applyItem.powerLabel.gameObject.SetActive(true);
                    applyItem.powerLabel.text = string.Format("{0}: {1}", TextManager.GetText("army_force"), applyItem.power);
                }
                else
                {
                    applyItem.powerLabel.gameObject.SetActive(false);
                    applyItem.powerLabel.text = "???";
                }
                // Agreeing to an application removes that row through EventAgreeApply.
                applyItem.Event_AgreeApply += EventAgreeApply;
            }
            teamList.Reposition();
            teamListScrollView.ResetPosition();
        }
    }

    /// <summary>
    /// Like the applications callback, it empties the grid and shows 0/0 first. The shared
    /// MyTroopPKLogDatas list is only replaced when the code is CODE_OK.
    /// </summary>
    public void FactionMyTroopPKLogListFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(string.Format("FactionMyTroopPKLogListFinish --------------- with code:{0} data:{1}", code, data));

        countLabel.text = string.Format("{0}/{1}", 0, 0);
        FactionBattleUI.RemoveAllPKLogItems();
        if (NetworkManager.CODE_OK == code)
        {
            FactionBattlePKLog.MyTroopPKLogDatas.Clear();

            pkLogCntPerPage = Convert.ToInt32(data["pageSize"]);
            myPKLogSize = Convert.ToInt32(data["logSize"]);
            if (myPKLogSize > 0)
            {
                int pageCount = CommonTools.ComputePageCount(myPKLogSize, pkLogCntPerPage);
                countLabel.text = string.Format("{0}/{1}", currentPKLogIndex + 1, pageCount);
            }
            else
            {
                countLabel.text = string.Format("{0}/{1}", 0, 0);
            }
            JsonArray pkLogList = data["logList"] as JsonArray;
            foreach (JsonObject item in pkLogList)
            {
                FactionPKLogData pkLogData = new FactionPKLogData();
                pkLogData.logID = Convert.ToInt32(item["logID"]);
                pkLogData.serverid1 = Convert.ToInt32(item["serverid1"]);
                pkLogData.serverid2 = Convert.ToInt32(item["serverid2"]);
                pkLogData.nick1 = (item["nick1"]).ToString();
                pkLogData.nick2 = (item["nick2"]).ToString();
                pkLogData.winner = Convert.ToInt32(item["winner"]);

                // atkSide is optional in the response. When it is missing, the field keeps
                // FactionPKLogData's default value.
                if (item.ContainsKey("atkSide"))
                {
                    pkLogData.atkSide = Convert.ToInt32(item["atkSide"]);
                }
                FactionBattlePKLog.MyTroopPKLogDatas.Add(pkLogData);
            }

            RefreshMyTroopPKLogList();
        }
    }

    /// <summary>
    /// Adds one row for each stored log to myTroopPKLogList, then lays the grid out again and
    /// scrolls it back to the start.
    /// </summary>
    private void RefreshMyTroopPKLogList()
    {
        foreach (var logData in FactionBattlePKLog.MyTroopPKLogDatas)
        {
            AttackCityProgressItem item = FactionBattleUI.AddPKLogItem(myTroopPKLogList);
            item.SetFactionBattleData(logData);
        }
        myTroopPKLogList.Reposition();
        myPKLogListScrollView.ResetPosition();
    }

	public void ButtonPreviousOnClick()
	{
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
		switch (applyPageState)
		{
			case ApplyPageState.MyTeam:
				break;

			case ApplyPageState.Applys:
                // The index changes before the request is sent, so the callback's counter shows
                // the new page. At index 0 nothing is sent.
                if (currentApplyIndex > 0)
                {
                    currentApplyIndex--;
                    NetworkManager.FactionTeamApplyList(currentApplyIndex, Player.WorldOrStateFactionBattle, FactionTeamApplyListFinish);
                }
				break;

            case ApplyPageState.MyPKLogs:
                if (currentPKLogIndex > 0)
                {
                    currentPKLogIndex--;
                    NetworkManager.FactionMyTroopPkLogList(currentPKLogIndex, Player.WorldOrStateFactionBattle, FactionMyTroopPKLogListFinish);
                }
                break;
		}
	}

	public void ButtonNextOnClick()
	{
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
		switch (applyPageState)
		{
			case ApplyPageState.MyTeam:
				break;

			case ApplyPageState.Applys:
                // Only moves forward while another page exists. Example: with a computed count of
                // 3, the indexes are 0 to 2, so index 2 sends nothing. A count of 0 or 1 also
                // sends nothing.
                int applyPageCount = CommonTools.ComputePageCount(applySize, applyItemCntPerPage);
                if (currentApplyIndex < applyPageCount - 1)
                {
                    currentApplyIndex++;
                    NetworkManager.FactionTeamApplyList(currentApplyIndex, Player.WorldOrStateFactionBattle, FactionTeamApplyListFinish);
                }
				break;

            case ApplyPageState.MyPKLogs:
                int pkLogPageCount = CommonTools.ComputePageCount(myPKLogSize, pkLogCntPerPage);
                if (currentPKLogIndex < pkLogPageCount - 1)
                {
                    currentPKLogIndex++;
                    NetworkManager.FactionMyTroopPkLogList(currentPKLogIndex, Player.WorldOrStateFactionBattle, FactionMyTroopPKLogListFinish);
                }
                break;
		}
	}

    /// <summary>
    /// SaveDialogConfirm(false) resets every trick row's pending change before the rows are
    /// recycled, so unconfirmed amounts are dropped.
    /// </summary>
    public void ButtonCloseOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        SaveDialogConfirm(false);
        RemoveAllFactionBattleTeamApplyItems();
        RemoveAllFactionBattleTrickPropItems();
        gameObject.SetActive(false);
    }

    //Event
    public void EventAgreeApply(string applyUid)
    {
        RemoveFactionBattleTeamApplyItem(applyUid);

        teamList.Reposition();
        teamListScrollView.ResetPosition();
    }

    //相关锦囊方法---------------------------------------------------
    /// <summary>
    /// 添加锦囊
    /// </summary>
    /// <param name="propId">锦囊道具ID</param>
    /// <param name="itemObj">如果背包内有锦囊，传入背包内的数据</param>
    public void AddFactionTrickItem(int propId, JsonObject itemObj = null)
    {
        FactionBattleTrickItem trickBagItem;
        // A recycled item is reused before a new one is made, and gets the same setting below.
        if (fbTrickSummaryGrid.transform.FindChild(propId.ToString()) == false)
        {
            GameObject item = recycledTrickItemQueue.Count > 0 ? recycledTrickItemQueue.Dequeue().gameObject : NGUITools.AddChild(fbTrickSummaryGrid.gameObject, fbTrickItemPrefab);
            item.transform.parent = fbTrickSummaryGrid.transform;
            trickBagItem = item.GetComponent<FactionBattleTrickItem>();        
            item.name = propId.ToString();
            trickBagItem.TrickPropId = propId;
            
            // All props are scanned. The count is reset only when a prop's ID matches, so with no
            // match a reused row keeps its old sprite, name and count.
            foreach (KeyValuePair<PropId, Prop> kvp in GameSystem.Props)
            {
                if (kvp.Value.PropData.ID == trickBagItem.TrickPropId)
                {
                    trickBagItem.trickSprite.spriteName = kvp.Value.SpriteNameText;
					trickBagItem.TrickNumber = 0;
                    trickBagItem.TrickPropName = kvp.Value.NameText;
                }
            }

            trickBagItem.InitAdjustNumberControl();

            trickPropItemList.Add(trickBagItem);
        }
    }

    public void RemoveFactionBattleTrickItem(int uid)
    {
    }

    public void RemoveAllFactionBattleTrickItems()
    {
    }

    /// <summary>
    /// Lays out the trick grid again and scrolls it back to the start.
    /// </summary>
    public void RefreshActivityIconList()
    {
        fbTrickSummaryGrid.Reposition();
        fbTrickSummaryScrollView.ResetPosition();
    }

    /// <summary>
    /// Opens a yes/no dialog whose answer is passed to SaveDialogConfirm.
    /// </summary>
    public void FactionBattleTrickPropCountChange(int count)
    {
        UISystem.ShowAddTrickBagDialog(TextManager.GetText("fb_add_confirm"), string.Empty, ConfirmStyle.YesNo, XiaoChanStyle.normal, SaveDialogConfirm);
    }

    /// <summary>
    /// On true it sends one FactionBattleTrickBagAdd per row with a positive temp count, and each
    /// row handles its own response. On false every row is reset.
    /// </summary>
    private void SaveDialogConfirm(bool confirm)
    {
        if (confirm)
        {
            foreach(FactionBattleTrickItem item in trickPropItemList)
            {
                if (item.TrickTempNumber > 0)
                {
                    NetworkManager.FactionBattleTrickBagAdd(item.TrickPropId, item.TrickTempNumber, Player.WorldOrStateFactionBattle, item.AddFactionBattleTrickBagFinish); 
                }
            }
        }
        else
        {
            foreach (FactionBattleTrickItem item in trickPropItemList)
            {
                item.Reset();
            }
        }
    }
    /// <summary>
    /// Logs the response code and message.
    /// </summary>
    private void AddFactionBattleTrickBagFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        string msg = Convert.ToString(data["msg"]);
        Debug.Log(string.Format("AddFactionBattleTrickBagFinish  --------------- with code:{0} data:{1} msg{2}", code, data, msg));

        if (NetworkManager.CODE_OK == code)
        {
        }
    }

    /// <summary>
    /// The default of 0, used by the applications and PK-log views, gives height 646 and hides the
    /// trick help button. Any other value, such as 1 from ShowMyTeam, gives 784 and shows the
    /// button.
    /// </summary>
    private void ResetBackGroundSize(int enter = 0)
    {
        
        if (enter == 0)
        {
            backgroundSprite3.height = 646;
            trickHelpButton.SetActive(false);
        }
        else
        {
            backgroundSprite3.height = 784;
            trickHelpButton.SetActive(true);
        }
    }
    /// <summary>
    /// Plays the click sound and shows the localized trick-bag help text and title in the help
    /// dialog.
    /// </summary>
    public void TrickHelpOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        string strHelpText = LocalizationTool.GetText("help_tip_faction_battle_trick_bag");
        string strTitle = LocalizationTool.GetText("help_title_faction_battle_trick_bag");
        UISystem.ShowHelpTipDialog(strHelpText, strTitle);
    }
}
