/*
 * Holds the faction battle screen and two plain data records for battle sites and rooms. Start
 * registers the static instance, hides the recycle holders so parked items stay out of view,
 * initializes both pages and requests the player's battle info. The reply sets the static phase
 * that the troop page reads, replaces the player's team info and marks stronghold types on the
 * map. The static PK log methods pool rows through instance, so they need Start to have run first.
 */
using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

public class FactionBattleSite
{
    public int id;
    public int type;
    public FactionID factionId;
    public int troopNum1;
    public int troopNum2;
    public bool isPK;

}
public class FactionRoomData{
    public int roomID;
    public int battleID;
    public int platformID1;
    public int platformID2;
    public int enable;
    public string beginTime;
}

/// <summary>
/// The faction battle screen and its start: it sets up the pages, fetches the player's battle
/// info (phase, team, site, map) and pools the PK log rows of the pages.
/// </summary>
public class FactionBattleUI : MonoBehaviour
{
    public static FactionBattleUI instance;
    /// <summary>
    /// Static so other pages, such as the troop detail page, can branch on the phase without a
    /// reference to this screen.
    /// </summary>
    public static FactionBattlePhase CurrentPhase;
    /// <summary>
    /// Replaced as a whole by GetFactionBattleInfoFinish, not updated in place.
    /// </summary>
    public static FactionBattleMyInfo FBMyInfo = new FactionBattleMyInfo();

    public FactionBattleTeamApplyPage teamApplyPage;
    public FactionBattleTroopDetailPage troopDetailPage;
    public Transform recycle;

    public FactionBattleMap FctBattleMap = new FactionBattleMap();

    private GameObject pkLogItemPrefab;
    private List<AttackCityProgressItem> pkLogItems = new List<AttackCityProgressItem>();
    /// <summary>
    /// Rows parked under recycle; AddPKLogItem uses them before instantiating new ones.
    /// </summary>
    private Queue<AttackCityProgressItem> recycledPKLogItems = new Queue<AttackCityProgressItem>();

    void Start()
    {
        instance = this;
        pkLogItemPrefab = Resources.Load("Prefab/AttackCityProgressItem") as GameObject;
        // Deactivating these holders hides every pooled item that is reparented under them.
        recycle.gameObject.SetActive(false);
        teamApplyPage.recycle.gameObject.SetActive(false);
        troopDetailPage.recycle.gameObject.SetActive(false);
        teamApplyPage.Init();
        troopDetailPage.Init();
        NetworkManager.GetFactionBattleInfo(Player.WorldOrStateFactionBattle, GetFactionBattleInfoFinish);
    }

    private void GetFactionBattleInfoFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(string.Format("GetFactionBattleInfoFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            CurrentPhase = (FactionBattlePhase)Convert.ToInt32(data["phase"]);
            // Members are parsed into a new object that is assigned to FBMyInfo only when the list
            // is complete; if a code is not OK, the old info stays.
            FactionBattleMyInfo info = new FactionBattleMyInfo();
            info.sitePosX = Convert.ToInt32(data["sitePosX"]);
            info.sitePosY = Convert.ToInt32(data["sitePosY"]);
            foreach (JsonObject jo in data["members"] as JsonArray)
            {
                FactionBattleTeamMember member = new FactionBattleTeamMember();
                member.uid = jo["uid"].ToString();
                member.serverid = Convert.ToInt32(jo["serverid"]);
                member.nick = jo["nick"].ToString();
                member.power = Convert.ToInt32(jo["power"]);
                member.icon = Convert.ToInt32(jo["icon"]);
                member.alive = Convert.ToBoolean(jo["alive"]);
                member.revive = Convert.ToBoolean(jo["revive"]);
                info.members.Add(member);
            }
            FBMyInfo = info;
            // Only cells named in the reply get a strongholdType; all other cells keep their
            // current value.
            foreach (JsonObject jo in data["map"] as JsonArray)
            {
                FctBattleMap.GetMapCell(Convert.ToInt32(jo["x"]), Convert.ToInt32(jo["y"])).strongholdType = Convert.ToInt32(jo["strongholdType"]);
            }
        }
    }

    public static void RemoveAllPKLogItems()
    {
        // Rows go back into the pool in list order, and the list is cleared afterwards so the next
        // AddPKLogItem calls start empty.
        foreach (AttackCityProgressItem item in instance.pkLogItems)
        {
            item.transform.parent = instance.recycle;
            instance.recycledPKLogItems.Enqueue(item);
        }
        instance.pkLogItems.Clear();
    }

    public static AttackCityProgressItem AddPKLogItem(UIGrid parent)
    {
        AttackCityProgressItem item;
        // A reused row is only reparented, so it keeps the scale and position it had under
        // recycle.
        if (instance.recycledPKLogItems.Count > 0)
        {
            item = instance.recycledPKLogItems.Dequeue();
            item.transform.parent = parent.transform;
        }
        else
        {
            item = NGUITools.AddChild(parent.gameObject, instance.pkLogItemPrefab).GetComponent<AttackCityProgressItem>();
        }
        instance.pkLogItems.Add(item);
        return item;
    }
}
