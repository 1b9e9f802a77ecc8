using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

/// <summary>
/// The attack-city page's city as the GetCitySummery reply gives it: owner family, declared
/// families, troops per gate, war times, war result, rank and recall counts, daily reward and the
/// city logs (one per PK round).
/// </summary>
public class CitySummary
{
    public static CitySummary Instance = new CitySummary();

    public int cityNo;
    public int warResult;
    public int nRecall;
    public int nRank;
    public int totalPKRound;
    public int ownerFamilyId;
    public int ownerServerId;
    public string ownerFamilyName = string.Empty;
    public int icon;
    public int outline;
    public string iconStr = string.Empty;
    public List<DeclareWarFamily> declareFamilys = new List<DeclareWarFamily>();
    public Dictionary<GateId, int> gateArmys = new Dictionary<GateId, int>();

    private bool dailyReward;
    private JsonArray logs = new JsonArray();

    public CitySummary()
    {
        for (int i = 1; i <= 5; i++)
        {
            gateArmys[(GateId)i] = 0;
        }
    }

    /// <summary>
    /// Replaces the summary. A family of the player among the declared ones means the family has
    /// declared on this city. An open page of the same city is refreshed.
    /// </summary>
    public static void GetCitySummeryFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("GetCitySummeryFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            CitySummary s = new CitySummary();
            s.cityNo = Convert.ToInt32(data["cityNo"]);
            s.warResult = Convert.ToInt32(data["warResult"]);
            s.nRecall = Convert.ToInt32(data["nRecall"]);
            s.nRank = Convert.ToInt32(data["nRank"]);
            s.totalPKRound = Convert.ToInt32(data["totalPKRound"]);
            s.ownerFamilyId = Convert.ToInt32(data["ownerFamilyId"]);
            s.ownerServerId = Convert.ToInt32(data["ownerServerId"]);
            s.ownerFamilyName = data["ownerFamilyName"].ToString();
            s.icon = Convert.ToInt32(data["icon"]);
            s.outline = Convert.ToInt32(data["outline"]);
            s.iconStr = data["iconStr"].ToString();
            s.dailyReward = Convert.ToInt32(data["dailyReward"]) == 1;
            s.logs = data["logs"] as JsonArray;
            foreach (JsonObject jo in data["declare"] as JsonArray)
            {
                DeclareWarFamily dwf = new DeclareWarFamily();
                dwf.serverId = Convert.ToInt32(jo["serverid"]);
                dwf.familyId = Convert.ToInt32(jo["familyid"]);
                dwf.familyName = jo["name"].ToString();
                s.declareFamilys.Add(dwf);
                if (Player.Family != null && dwf.familyId == Player.FamilyId)
                {
                    Player.Family.DeclareWarCityId = s.cityNo;
                }
            }
            foreach (KeyValuePair<string, object> entry in data["gateArmys"] as JsonObject)
            {
                s.gateArmys[(GateId)Convert.ToInt32(entry.Key)] = Convert.ToInt32(entry.Value);
            }
            Instance = s;

            AttackCityUI ui = UISystem.Instance.attackCityUI;
            ui.SetSendArmyEndTimeDateTime(Convert.ToInt64(data["tSendArmyEnd"]));
            ui.SetACStartTimeDateTime(Convert.ToInt64(data["tSiegeStart"]));
            if (ui.IsVisible && ui.ChosenCityNo == s.cityNo)
            {
                ui.RefreshDeclareWarFamilys();
                ui.RefreshCityInfos(s.cityNo);
            }
        }
    }

    public bool HasDailyReward(int cityNo)
    {
        return dailyReward && cityNo == this.cityNo;
    }

    public void GainDailyReward(int cityNo)
    {
        if (cityNo == this.cityNo)
        {
            dailyReward = false;
        }
    }

    /// <summary>
    /// Shows the logs of rounds 1 to roundIndex, each as who defeated whom at which gate.
    /// </summary>
    public void RefreshLogs(int roundIndex)
    {
        string text = string.Empty;
        foreach (JsonObject log in logs)
        {
            if (Convert.ToInt32(log["round"]) <= roundIndex)
            {
                bool atkIsWin = Convert.ToInt32(log["atkIsWin"]) == 1;
                text += string.Format(TextManager.GetText("ac_city_log"), log["round"], TextManager.GetText("gate_" + log["gate"]),
                    atkIsWin ? log["atkNick"] : log["defNick"], atkIsWin ? log["defNick"] : log["atkNick"]) + "\n";
            }
        }
        UISystem.Instance.attackCityUI.cityLogsLabel.text = text;
    }
}
