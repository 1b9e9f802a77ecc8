using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

/// <summary>
/// The game's boot component and its state: soldiers, heroes, resources and props by id, the
/// siege troop arrangement (saved and edited) and the server time. Awake loads the config tables,
/// Start logs in; the login reply fills the player, the family, this state and the city.
/// </summary>
public class GameSystem : MonoBehaviour
{
    public static GameSystem Instance;

    public static Dictionary<SoldierId, Soldier> Soldiers;
    public static Dictionary<HeroId, Hero> Heros = new Dictionary<HeroId, Hero>();
    public static Dictionary<ResourceId, Resource> Resources;
    public static Dictionary<PropId, Prop> Props;
    // The city level that unlocks each soldier type.
    public static Dictionary<SoldierId, int> soldierUnlockTable;
    // Battle position of each soldier type in the saved siege troop, and in the one being edited.
    public static Dictionary<SoldierId, int> attackCityPkSoldiers = new Dictionary<SoldierId, int>();
    public static Dictionary<SoldierId, int> NewPkSoldiers = new Dictionary<SoldierId, int>();
    public static int attackCityArmyBattlePos;
    public static HeroStorage MyAttackCityStorage = new HeroStorage();
    public static bool AttackCityMode { get; set; }

    private static long loginServerTime;
    private static float loginTime;

    void Awake()
    {
        Instance = this;
        City.Instance = new City();
        Player.Instance = new Player();
        CitySummary.Instance = new CitySummary();
        attackCityPkSoldiers.Clear();
        NewPkSoldiers.Clear();
        MyAttackCityStorage = new HeroStorage();
        DataManager.Load();
    }

    void Start()
    {
        NetworkManager.Login(LoginFinish);
    }

    private void LoginFinish(JsonObject data)
    {
        int code = Convert.ToInt32(data["code"]);
        Debug.Log(String.Format("LoginFinish --------------- with code:{0} data:{1}", code, data));
        if (NetworkManager.CODE_OK == code)
        {
            loginServerTime = Convert.ToInt64(data["serverTime"]);
            loginTime = Time.time;

            Player.UID = Convert.ToInt32(data["uid"]);
            Player.PlayerName = data["nick"].ToString();
            Player.ServerId = Convert.ToInt32(data["serverid"]);
            Player.HeadIconId = Convert.ToInt32(data["icon"]);
            Player.LeftPreAttackCityFightCount = Convert.ToInt32(data["preFightCount"]);
            Player.OpendACCityId = ToIntList(data["openCities"]);
            Player.Family = null;
            Player.FamilyId = 0;
            JsonObject f = data["family"] as JsonObject;
            if (f != null)
            {
                Family family = new Family();
                family.Id = Convert.ToInt32(f["id"]);
                family.Name = f["name"].ToString();
                family.Position = Convert.ToInt32(f["position"]);
                family.OwnCityList = ToIntList(f["cities"]);
                family.MemberUids = ToIntList(f["members"]);
                Player.Family = family;
                Player.FamilyId = family.Id;
            }

            foreach (JsonObject jo in data["soldiers"] as JsonArray)
            {
                Soldier soldier = Soldiers[(SoldierId)Convert.ToInt32(jo["sid"])];
                soldier.PopulationCount = Convert.ToInt32(jo["num"]);
                soldier.Level = Convert.ToInt32(jo["lv"]);
            }
            Heros.Clear();
            foreach (int id in ToIntList(data["heros"]))
            {
                Heros.Add((HeroId)id, new Hero((HeroId)id));
            }
            foreach (KeyValuePair<string, object> entry in data["resources"] as JsonObject)
            {
                SetResourceCount((ResourceId)Convert.ToInt32(entry.Key), Convert.ToInt32(entry.Value));
            }
            foreach (KeyValuePair<string, object> entry in data["props"] as JsonObject)
            {
                Props[(PropId)Convert.ToInt32(entry.Key)].PropCount = Convert.ToInt32(entry.Value);
            }
            City.CityLevel = Convert.ToInt32(data["cityLevel"]);
            // The attack-city page fetches the saved siege troop when it is first set up.
            UISystem.Instance.attackCityUI.NeedGetArmyInfo = true;
        }
    }

    private static List<int> ToIntList(object array)
    {
        List<int> list = new List<int>();
        foreach (object o in array as JsonArray)
        {
            list.Add(Convert.ToInt32(o));
        }
        return list;
    }

    /// <summary>
    /// The login's server time (ms) run on by the engine clock.
    /// </summary>
    public static long GetCurrentServerTimeLong()
    {
        return loginServerTime + (long)Math.Round((Time.time - loginTime) * 1000.0);
    }

    public static double GetCurrentServerTime()
    {
        return GetCurrentServerTimeLong() / 1000.0;
    }

    public static void SetResourceCount(ResourceId id, int count)
    {
        Resources[id].SetCount(count);
    }

    /// <summary>
    /// True if a soldier type with soldiers is chosen for the siege troop, else tells the player.
    /// </summary>
    public bool CheckHasArmy()
    {
        foreach (SoldierId id in NewPkSoldiers.Keys)
        {
            if (Soldiers[id].AttackCityPreparedSoldierStorage.PopulationCount > 0)
            {
                return true;
            }
        }
        UISystem.ShowDialog(TextManager.GetText("ac_no_army"), string.Empty, ConfirmStyle.Yes, XiaoChanStyle.normal);
        return false;
    }

    /// <summary>
    /// Builds a troop's soldiers from server data: [{sid, num, lv, pos, heros: [{hid}]}], where hid
    /// 0 is an empty hero slot.
    /// </summary>
    public static List<Soldier> ConstructSolderList(JsonArray troop, int battleType)
    {
        List<Soldier> list = new List<Soldier>();
        foreach (JsonObject jo in troop)
        {
            Soldier soldier = new Soldier((SoldierId)Convert.ToInt32(jo["sid"]), true);
            soldier.Level = Convert.ToInt32(jo["lv"]);
            soldier.AttackCityPreparedSoldierStorage.PopulationCount = Convert.ToInt32(jo["num"]);
            List<Hero> heros = new List<Hero>();
            foreach (JsonObject hero in jo["heros"] as JsonArray)
            {
                int hid = Convert.ToInt32(hero["hid"]);
                if (hid > 0)
                {
                    heros.Add(new Hero((HeroId)hid));
                }
            }
            soldier.AttackCityPreparedSoldierStorage.SetHerosToList(heros);
            list.Add(soldier);
        }
        return list;
    }

    public static List<int> ConstructSolderPosList(JsonArray troop)
    {
        List<int> list = new List<int>();
        foreach (JsonObject jo in troop)
        {
            list.Add(Convert.ToInt32(jo["pos"]));
        }
        return list;
    }

    public static int CalculateArmyFightingForce(List<Soldier> soldiers, int battleType)
    {
        int force = 0;
        foreach (Soldier soldier in soldiers)
        {
            force += soldier.AttackCityPreparedSoldierStorage.FightingPower;
        }
        return force;
    }
}
