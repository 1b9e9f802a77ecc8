using SimpleJson;
using UnityEngine;

/// <summary>
/// Data for one battle site; troopNum1 and troopNum2 hold separate troop counts.
/// </summary>
public class FactionBattleSite
{
    public int id;
    public int type;
    public FactionID factionId;
    public int troopNum1;
    public int troopNum2;
    public bool isPK;

}
/// <summary>
/// Data for one battle room, linking a battle to two platform ids.
/// </summary>
public class FactionRoomData{
    public int roomID;
    public int battleID;
    public int platformID1;
    public int platformID2;
    public int enable;
    public string beginTime;
}
