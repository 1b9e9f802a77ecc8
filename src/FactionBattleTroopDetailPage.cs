/*
 * Shows one player's faction battle troops in a popup. Init loads the row prefabs and hides the
 * page. Show fills the owner header and passes the troop JSON to RefreshTroop. RefreshTroop parks
 * every current row in recycle queues and builds one soldier row per stored entry, with a hero
 * sub-row for each hero. It then starts three chained coroutines, each waiting a frame before it
 * repositions; the last one lays out the main table and resets its scroll view. The chat button
 * fetches the player's info and opens world chat aimed at that player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

public class FactionBattleTroopDetailPage : MonoBehaviour
{
    public UITable detailArmysTable;
    public HeadIconForScaleItem ownerIconItem;
    public UILabel ownerNameLabel;
    public UILabel familyLabel;
    public UILabel fightingForceLabel;
    public Transform recycle;
    public GameObject chatButton;

    /// <summary>
    /// Kept from Show for ButtonChatOnClick; in world mode uid is parsed as a whole number,
    /// otherwise only its second '_' part is.
    /// </summary>
    string uid;
    int serverId;

    GameObject enemyArmyItemPrefab;
    GameObject enemyArmySubItemPrefab;
    /// <summary>
    /// Rows now on screen; heroDetailItemList holds the hero sub-rows of every soldier row
    /// together.
    /// </summary>
    List<ArmySimpleInfoItem> soldierDetailItemList = new List<ArmySimpleInfoItem>(5);
    List<ArmySimpleInfoItem> heroDetailItemList = new List<ArmySimpleInfoItem>(5);

    /// <summary>
    /// Pooled rows waiting under recycle; AddSoldierItem and AddHeroItem take from these before
    /// instantiating prefabs.
    /// </summary>
    Queue<ArmySimpleInfoItem> recycledSoldierItemQueue = new Queue<ArmySimpleInfoItem>(5);
    Queue<ArmySimpleInfoItem> recycledHeroItemQueue = new Queue<ArmySimpleInfoItem>(10);

    /// <summary>
    /// Read and then cleared by RepositionItemPrior1 and RepositionItemPrior2 in turn.
    /// </summary>
    List<ArmySimpleInfoItem> needRepositionItemPrior1 = new List<ArmySimpleInfoItem>(5);
    List<ArmySimpleInfoItem> needRepositionItemPrior2 = new List<ArmySimpleInfoItem>(5);

    void Start()
    {

    }

    /// <summary>
    /// Must run before any row is added, since new rows are instantiated from these prefabs;
    /// FactionBattleUI.Start calls it once and the null checks keep repeat calls from reloading.
    /// </summary>
    public void Init()
    {
        if (enemyArmyItemPrefab == null)
        {
            enemyArmyItemPrefab = Resources.Load("Prefab/EnemyArmyItem") as GameObject;
        }
        if (enemyArmySubItemPrefab == null)
        {
            enemyArmySubItemPrefab = Resources.Load("Prefab/EnemyArmySubItem") as GameObject;
        }
        gameObject.SetActive(false);
    }

    public void Show(string uid, int serverId, JsonArray troopDatas, string playerName, int headIcon, int power,bool showChat)
    {
        this.uid = uid;
        this.serverId = serverId;
        gameObject.SetActive(true);

        // The chat button appears only in world mode (0) and only when the caller asks for it.
        if(Player.WorldOrStateFactionBattle == 0)
        {
            chatButton.SetActive(showChat);
        }else{
            chatButton.SetActive(false);
        }
        ownerIconItem.HeadIconId = headIcon;
        ownerNameLabel.text = playerName;
        // Joins the server id with a localized short server label, e.g. 12 followed by that
        // label's text.
        familyLabel.text = string.Format("{0}{1}",serverId,TextManager.GetText("server_short"));

        // During the Join phase the label shows the power given here; in other phases RefreshTroop
        // computes it from the troop data, so a bare RefreshTroop in Join leaves the label
        // unchanged.
        if(FactionBattleUI.CurrentPhase == FactionBattlePhase.Join)
        {
            fightingForceLabel.text = power.ToString();
        }
        RefreshTroop(troopDatas);
    }

    public void RefreshTroop(JsonArray troopDatas)
    {
        // Hero rows are moved out first, so each soldier row's sub-table is repositioned after its
        // heroes have left.
        foreach (ArmySimpleInfoItem item in heroDetailItemList)
        {
            recycledHeroItemQueue.Enqueue(item);
            item.transform.parent = recycle;
        }
        foreach (ArmySimpleInfoItem item in soldierDetailItemList)
        {
            recycledSoldierItemQueue.Enqueue(item);
            item.subItemTable.Reposition();
            item.transform.parent = recycle;
        }

        soldierDetailItemList.Clear();
        heroDetailItemList.Clear();

        // soldierList and posList are read with the same index, so posList[i] is the position of
        // soldierList[i].
        List<Soldier> soldierList = GameSystem.ConstructSolderList(troopDatas, (int)BattleType.Store);
        List<int> posList = GameSystem.ConstructSolderPosList(troopDatas);

        if (FactionBattleUI.CurrentPhase != FactionBattlePhase.Join)
        {
            var newSoldierList = GameSystem.ConstructSolderList(troopDatas, (int)BattleType.Store);
            fightingForceLabel.text = GameSystem.CalculateArmyFightingForce(newSoldierList, (int)BattleType.Store).ToString();
        }

        for (int i = 0; i < soldierList.Count; i++)
        {
            Soldier soldierTemp = soldierList[i];
			// Entries holding neither population nor heroes get no row, though their position is
			// still skipped in posList.
			if (soldierTemp.AttackCityPreparedSoldierStorage.PopulationCount > 0 ||
			    soldierTemp.AttackCityPreparedSoldierStorage.Heros.Count > 0) {
                AddSoldierItem(soldierTemp, posList[i]);
            }
        }

        // Layout is deferred to later frames through the coroutine chain rather than done in this
        // call.
        StartCoroutine(RepositionItemPrior1());
    }

    public void AddSoldierItem(Soldier soldier, int pos)
    {
        ArmySimpleInfoItem soldierItem = null;
        if (recycledSoldierItemQueue.Count > 0)
        {
            soldierItem = recycledSoldierItemQueue.Dequeue();
            soldierItem.transform.parent = detailArmysTable.transform;
        }
        else
        {
            GameObject soldierItemObj = NGUITools.AddChild(detailArmysTable.gameObject, enemyArmyItemPrefab);
            soldierItem = soldierItemObj.GetComponent<ArmySimpleInfoItem>();
        }

        // Zero-padded to three digits so name order follows pos: 7 becomes "007" and sorts before
        // "012".
        soldierItem.gameObject.name = string.Format("{0:000}", pos);
        soldierDetailItemList.Add(soldierItem);

        soldierItem.DataObject = soldier;

		// Each hero gets a sub-row inside this soldier row's subItemTable, not in the main table.
		foreach (Hero hero in soldier.AttackCityPreparedSoldierStorage.Heros) {
            AddHeroItem(hero, soldierItem.subItemTable);
        }

        soldierItem.RepositionChild();
    }

    public void AddHeroItem(Hero hero, UITable parentObj)
    {
        ArmySimpleInfoItem heroItem = null;
        if (recycledHeroItemQueue.Count > 0)
        {
            heroItem = recycledHeroItemQueue.Dequeue();
            heroItem.transform.parent = parentObj.transform;
            // A pooled row keeps the transform it had under recycle, so scale and position are
            // reset to match a freshly added child.
            heroItem.transform.localScale = Vector3.one;
            heroItem.transform.localPosition = Vector3.zero;
        }
        else
        {
            GameObject heroItemObj = NGUITools.AddChild(parentObj.gameObject, enemyArmySubItemPrefab);
            heroItem = heroItemObj.GetComponent<ArmySimpleInfoItem>();
        }

        // Named by the hero id, e.g. id 5 gives "5.HeroDetailItemList".
        heroItem.name = string.Format("{0}.HeroDetailItemList", (int)hero.Id);

        heroDetailItemList.Add(heroItem);

        heroItem.DataObject = hero;

        heroItem.RepositionChild();
    }

    IEnumerator RepositionItemPrior1()
    {
        // A zero-second wait still suspends until a later frame, giving the new rows time to
        // update before repositioning.
        yield return new WaitForSeconds(0);
        foreach (ArmySimpleInfoItem item in needRepositionItemPrior1)
        {
            item.RepositionChild();
        }

        needRepositionItemPrior1.Clear();
        // Each step starts the next, so the main table is laid out only after both lists are
        // handled.
        StartCoroutine(RepositionItemPrior2());
    }

    IEnumerator RepositionItemPrior2()
    {
        yield return new WaitForSeconds(0);
        foreach (ArmySimpleInfoItem item in needRepositionItemPrior2)
        {
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;
            item.RepositionChild();
        }

        needRepositionItemPrior2.Clear();
        StartCoroutine(RepositionItemPrior3());
    }

    IEnumerator RepositionItemPrior3()
    {
        yield return new WaitForSeconds(0);
        detailArmysTable.Reposition();

        // Expects the table's parent to carry a UIScrollView; the reset scrolls back to the start
        // of the new content.
        detailArmysTable.transform.parent.GetComponent<UIScrollView>().ResetPosition();
    }

    #region UI button callback
    public void ButtonChatOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        if (Player.WorldOrStateFactionBattle == 0)
        {
           
            // In world mode the stored uid must parse as an int, or Convert.ToInt32 throws.
            NetworkManager.GetPlayerInfo(Convert.ToInt32(uid), serverId, GetPlayerInfoCallback);
        }
        else
        {   
            // In the other mode the uid is split on '_' and the second part is used, e.g. "3_1024"
            // asks for player 1024.
            if (uid.Split('_').Length > 1 && uid.Split('_')[1] != null)
            {
                NetworkManager.GetPlayerInfo(Convert.ToInt32(uid.Split('_')[1]), serverId, GetPlayerInfoCallback);

            }
        }

    }

    public void ButtonCloseOnClick()
    {
        SoundSystem.Instance.PlayUISFX(sfxClipName.sfx_button_press);
        gameObject.SetActive(false);
    }

    public void GetPlayerInfoCallback(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(string.Format("GetPlayerInfoCallback --------------- with code:{0} data:{1}", code, data));
        // Any code other than CODE_OK is only logged and chat is not opened.
        if (code == NetworkManager.CODE_OK)
        {
            PlayerInfo playerTemp = new PlayerInfo();
            playerTemp.Reset();
            playerTemp.Parse(data);
            UISystem.Instance.worldChatUI.SetToPageShowState();
            UISystem.Instance.worldChatUI.PrepareChatToPlayer(playerTemp.playerId, playerTemp.playerName, playerTemp.playerIconId, playerTemp.vip, playerTemp.serverId);
        }
    }
    #endregion
}
