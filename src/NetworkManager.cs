/*
 * Each public method sends one request whose route is the method's own name and whose body is its
 * arguments under fixed keys; Msg builds the body and Send logs the reply before handing it to the
 * caller. The methods with a two-argument callback also return the sent message, so the reply
 * handler can read back the request's values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SimpleJson;
using UnityEngine;

/// <summary>
/// The game's requests. Each builds its message from its arguments and sends it to the game
/// server under its own name as the route; the reply is logged and handed to the callback, with
/// the message sent for the callbacks that read it back.
/// </summary>
public static class NetworkManager
{
    public const int CODE_OK = 0;

    /// <summary>
    /// Takes alternating key and value arguments, so it needs an even count with a string at each
    /// even index. Example: Msg("cityNo", 3, "gateId", 2) gives {cityNo: 3, gateId: 2}; Msg() gives
    /// an empty object.
    /// </summary>
    private static JsonObject Msg(params object[] keyValues)
    {
        JsonObject msg = new JsonObject();
        for (int i = 0; i < keyValues.Length; i += 2)
        {
            msg[(string)keyValues[i]] = keyValues[i + 1];
        }
        return msg;
    }

    /// <summary>
    /// CallerMemberName fills route with the calling method's name, so Login sends to route
    /// "Login"; renaming any public method here changes the route the server sees.
    /// </summary>
    private static void Send(JsonObject msg, Action<JsonObject> callback, [CallerMemberName] string route = null)
    {
        GameServer.Request(route, msg, data =>
        {
            Debug.Log(String.Format("{0} reply --------------- {1}", route, data));
            // The caller's callback runs only after the reply is logged, inside the reply handler.
            callback(data);
        });
    }

    public static void Login(Action<JsonObject> callback)
    {
        Send(Msg(), callback);
    }

    public static void GetAttackCityState(Action<JsonObject> callback)
    {
        Send(Msg(), callback);
    }

    public static void GetAtkCityArmys(Action<JsonObject> callback)
    {
        Send(Msg(), callback);
    }

    public static void SetAtkCityArmys(List<SetPreTroopData> troops, Action<JsonObject> callback)
    {
        // Each troop becomes {sid, num, pos, heros}, with heros as a plain array of ids rather
        // than the {hid} objects ConstructSolderList reads.
        JsonArray troopArray = new JsonArray();
        foreach (SetPreTroopData troop in troops)
        {
            JsonArray heros = new JsonArray();
            foreach (Hero hero in troop.heros)
            {
                heros.Add((int)hero.Id);
            }
            // An empty heros list is sent as an empty array.
            troopArray.Add(Msg("sid", troop.sid, "num", troop.num, "pos", troop.pos, "heros", heros));
        }
        Send(Msg("troop", troopArray), callback);
    }

    public static void GetCitySummery(int cityNo, bool isOwnCity, Action<JsonObject> callback, int type, int refresh)
    {
        // isOwnCity goes out as a JSON boolean, while type and refresh stay numbers.
        Send(Msg("cityNo", cityNo, "isOwnCity", isOwnCity, "type", type, "refresh", refresh), callback);
    }

    public static void GetCityGatePreWarData(bool defenceList, int cityNo, int gateId, Action<JsonObject> callback)
    {
        // The bool argument is sent under the key "defence".
        Send(Msg("defence", defenceList, "cityNo", cityNo, "gateId", gateId), callback);
    }

    public static void GetCityGateInWarData(bool isOurCity, int cityNo, int gateId, Action<JsonObject> callback)
    {
        Send(Msg("isOurCity", isOurCity, "cityNo", cityNo, "gateId", gateId), callback);
    }

    public static void AcDeclareWar(int cityNo, bool isOurCity, Action<JsonObject> callback)
    {
        // The city number and the own-city flag are the whole body.
        Send(Msg("cityNo", cityNo, "isOurCity", isOurCity), callback);
    }

    public static void ACSendTroop(int cityNo, int gateId, bool isOurCity, int fightForce, int marchTokenCount, Action<JsonObject, JsonObject> callback)
    {
        // The fight force is sent as "power" and the march token count as "useNum".
        JsonObject msg = Msg("cityNo", cityNo, "gateId", gateId, "isOurCity", isOurCity, "power", fightForce, "useNum", marchTokenCount);
        // The lambda captures msg, so the handler receives both the reply and the request it
        // answers.
        Send(msg, data => callback(data, msg));
    }

    public static void UseMarchOrder(int troopId, int propId, int useCount, Action<JsonObject, JsonObject> callback)
    {
        // The prop id goes out under "propID" and the count under "useNum".
        JsonObject msg = Msg("troopId", troopId, "propID", propId, "useNum", useCount);
        Send(msg, data => callback(data, msg));
    }

    public static void ACTroopTransfer(int troopId, int gateId, Action<JsonObject> callback)
    {
        Send(Msg("troopId", troopId, "gateId", gateId), callback);
    }

    public static void ACGetTroopDetail(int troopId, Action<JsonObject> callback)
    {
        Send(Msg("troopId", troopId), callback);
    }

    /// <summary>
    /// The peer's name goes out under "defName" and the player's force under "power".
    /// </summary>
    public static void AttackCityForceFight(int troopId, int peerUid, int myFightForce, string peerName, Action<JsonObject, JsonObject> callback)
    {
        JsonObject msg = Msg("troopId", troopId, "peerUid", peerUid, "power", myFightForce, "defName", peerName);
        Send(msg, data => callback(data, msg));
    }

    public static void UpdatePreFightWinnerForce(int troopId, int fightForce, Action<JsonObject> callback)
    {
        // Sends the troop's new force under "power".
        Send(Msg("troopId", troopId, "power", fightForce), callback);
    }

    public static void RecallList(int cityNo, Action<JsonObject> callback)
    {
        Send(Msg("cityNo", cityNo), callback);
    }

    public static void AcRecallTroop(int cityNo, Action<JsonObject> callback)
    {
        Send(Msg("cityNo", cityNo), callback);
    }

    public static void AcRankData(int cityNo, Action<JsonObject> callback)
    {
        Send(Msg("cityNo", cityNo), callback);
    }

    public static void AcRankReward(int cityNo, Action<JsonObject> callback)
    {
        Send(Msg("cityNo", cityNo), callback);
    }

    public static void AcDailyReward(int cityNo, Action<JsonObject> callback)
    {
        Send(Msg("cityNo", cityNo), callback);
    }

    public static void GetFactionBattleInfo(int worldOrState, Action<JsonObject> callback)
    {
        // The same worldOrState value is added to every faction request below.
        Send(Msg("worldOrState", worldOrState), callback);
    }

    public static void FactionTeamApplyList(int pageIndex, int worldOrState, Action<JsonObject> callback)
    {
        // The page index is sent under "page".
        Send(Msg("page", pageIndex, "worldOrState", worldOrState), callback);
    }

    /// <summary>
    /// uid is a string here, unlike the int uid of GetPlayerInfo.
    /// </summary>
    public static void FactionTeamAgreeApply(string uid, int worldOrState, Action<JsonObject> callback)
    {
        Send(Msg("uid", uid, "worldOrState", worldOrState), callback);
    }

    public static void FactionMyTroopPkLogList(int pageIndex, int worldOrState, Action<JsonObject> callback)
    {
        Send(Msg("page", pageIndex, "worldOrState", worldOrState), callback);
    }

    public static void GetFactionBattleTrickBagData(int worldOrState, Action<JsonObject> callback)
    {
        Send(Msg("worldOrState", worldOrState), callback);
    }

    public static void FactionBattleTrickBagAdd(int propId, int count, int worldOrState, Action<JsonObject> callback)
    {
        // The prop id goes out under "propid" and the count under "num".
        Send(Msg("propid", propId, "num", count, "worldOrState", worldOrState), callback);
    }

    public static void GetPlayerInfo(int uid, int serverId, Action<JsonObject> callback)
    {
        // The server id goes out under "serverid".
        Send(Msg("uid", uid, "serverid", serverId), callback);
    }
}
