/*
 * These are plain data holders for the faction battle: the PK log rows, the player's own troop log
 * kept in a static list, the team members, and a player record that is filled from the
 * GetPlayerInfo reply.
 */
using System;
using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// AttackCityProgressItem reads winner as 1 for the first player and 2 for the second, and shows no
/// winner for any other value.
/// </summary>
public class FactionPKLogData
{
    public int logID;
    public int serverid1;
    public int serverid2;
    public string nick1;
    public string nick2;
    public int winner;
    public int atkSide;
}

public class FactionBattlePKLog
{
    /// <summary>
    /// The list is static, so every reader sees the same list until it is replaced or cleared.
    /// </summary>
    public static List<FactionPKLogData> MyTroopPKLogDatas = new List<FactionPKLogData>();
}

public class FactionBattleTeamMember
{
    public string uid;
    public int serverid;
    public string nick;
    public int power;
    public int icon;
    public bool alive;
    public bool revive;
}

public class PlayerInfo
{
    public int playerId;
    public string playerName;
    public int playerIconId;
    public int vip;
    public int serverId;

    /// <summary>
    /// The name is reset to an empty string, not null, so labels bound to it show nothing.
    /// </summary>
    public void Reset()
    {
        playerId = 0;
        playerName = string.Empty;
        playerIconId = 0;
        vip = 0;
        serverId = 0;
    }

    // The GetPlayerInfo reply: uid, nick, icon, vip, serverid; a missing field keeps its value.
    public void Parse(JsonObject data)
    {
        // A present field that is not numeric makes Convert.ToInt32 throw. Any fields already read
        // stay changed.
        object v;
        if (data.TryGetValue("uid", out v)) playerId = Convert.ToInt32(v);
        if (data.TryGetValue("nick", out v)) playerName = v.ToString();
        if (data.TryGetValue("icon", out v)) playerIconId = Convert.ToInt32(v);
        if (data.TryGetValue("vip", out v)) vip = Convert.ToInt32(v);
        if (data.TryGetValue("serverid", out v)) serverId = Convert.ToInt32(v);
    }
}
