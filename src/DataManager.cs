/*
 * Load reads the JSON tables of the data folder and fills two kinds of store: the GameSystem
 * dictionaries of resources, soldiers, soldier unlock levels and props, and private lookup tables
 * that the Get methods read later. Load has to run before any getter, since before it the lookup
 * tables are empty. Each getter indexes its dictionary directly, so an unknown id throws
 * KeyNotFoundException rather than returning null. The GameSystem dictionaries and the reward list
 * are rebuilt on every Load. The other private tables are never cleared, and each new entry
 * overwrites the old one with the same key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SimpleJson;

/// <summary>
/// Reads the config tables in data/ and builds GameSystem's soldiers, resources and props from
/// them (counts come from the login).
/// </summary>
public static class DataManager
{
    private static Dictionary<int, PropData> propDatas = new Dictionary<int, PropData>();
    private static Dictionary<HeroId, HeroData> heroDatas = new Dictionary<HeroId, HeroData>();
    private static Dictionary<SoldierId, int> soldierPowers = new Dictionary<SoldierId, int>();
    private static Dictionary<RandomEventType, EventData> eventDatas = new Dictionary<RandomEventType, EventData>();
    private static Dictionary<int, NPCCityData> npcCityDatas = new Dictionary<int, NPCCityData>();
    private static AttackCityRewardDatas attackCityRewardDatas = new AttackCityRewardDatas();

    /// <summary>
    /// The table name becomes a file path under the application's base directory; "soldiers", for
    /// example, reads data/soldiers.json. File.ReadAllText throws if that file is missing.
    /// </summary>
    public static object ReadJson(string name)
    {
        return SimpleJson.SimpleJson.DeserializeObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", name + ".json")));
    }

    /// <summary>
    /// Convert.ToInt32 throws OverflowException for a number outside the int range, so each numeric
    /// field must fit in 32 bits.
    /// </summary>
    private static int Int(JsonObject jo, string key)
    {
        return Convert.ToInt32(jo[key]);
    }

    public static void Load()
    {
        GameSystem.Resources = new Dictionary<ResourceId, Resource>();
        foreach (JsonObject jo in ReadJson("resources") as JsonArray)
        {
            ResourceData data = new ResourceData();
            data.CityLevel = Int(jo, "cityLevel");
            data.PickupWeight = Int(jo, "weight");
            // A resource without a consume list keeps an empty ConsumeResourceList.
            if (jo.ContainsKey("consume"))
            {
                // Each consume entry is a two-element array that is read by position, so [[1,50]]
                // gives d1 = 1 and d2 = 50.
                foreach (JsonArray item in jo["consume"] as JsonArray)
                {
                    ConsumeItem consume = new ConsumeItem();
                    consume.d1 = Convert.ToInt32(item[0]);
                    consume.d2 = Convert.ToInt32(item[1]);
                    data.ConsumeResourceList.Add(consume);
                }
            }
            ResourceId id = (ResourceId)Int(jo, "id");
            // Add throws ArgumentException on a repeated resource id, so ids in resources.json
            // must be unique.
            GameSystem.Resources.Add(id, new Resource(id, data));
        }

        GameSystem.Soldiers = new Dictionary<SoldierId, Soldier>();
        GameSystem.soldierUnlockTable = new Dictionary<SoldierId, int>();
        foreach (JsonObject jo in ReadJson("soldiers") as JsonArray)
        {
            SoldierId id = (SoldierId)Int(jo, "id");
            // Powers are written with the indexer, but the two Add calls below throw on a repeated
            // soldier id.
            soldierPowers[id] = Int(jo, "power");
            GameSystem.soldierUnlockTable.Add(id, Int(jo, "cityLevel"));
            GameSystem.Soldiers.Add(id, new Soldier(id, false));
        }

        GameSystem.Props = new Dictionary<PropId, Prop>();
        foreach (JsonObject jo in ReadJson("props") as JsonArray)
        {
            PropData data = new PropData();
            data.ID = Int(jo, "id");
            data.Value = Int(jo, "value");
            // The same id keys both tables: propDatas uses the raw int and GameSystem.Props uses
            // the PropId cast.
            propDatas[data.ID] = data;
            GameSystem.Props.Add((PropId)data.ID, new Prop((PropId)data.ID, data));
        }

        foreach (JsonObject jo in ReadJson("heros") as JsonArray)
        {
            HeroData data = new HeroData();
            data.Quality = Int(jo, "quality");
            heroDatas[(HeroId)Int(jo, "id")] = data;
        }

        foreach (JsonObject jo in ReadJson("events") as JsonArray)
        {
            EventData data = new EventData();
            data.CityLevel = Int(jo, "cityLevel");
            eventDatas[(RandomEventType)Int(jo, "type")] = data;
        }

        foreach (JsonObject jo in ReadJson("npc_cities") as JsonArray)
        {
            NPCCityData data = new NPCCityData();
            data.CityNo = Int(jo, "cityNo");
            data.State = Int(jo, "state");
            data.Level = Int(jo, "level");
            npcCityDatas[data.CityNo] = data;
        }

        // The list is replaced rather than cleared, so a second Load does not append a second copy
        // of every row.
        attackCityRewardDatas = new AttackCityRewardDatas();
        foreach (JsonObject jo in ReadJson("ac_rewards") as JsonArray)
        {
            AttackCityRewardData data = new AttackCityRewardData();
            data.RankingType = Int(jo, "type");
            data.RankFrom = Int(jo, "from");
            data.RankTo = Int(jo, "to");
            data.Reward1Count = Int(jo, "reward");
            // Rows keep the order of the file, because nothing sorts them.
            attackCityRewardDatas.list.Add(data);
        }
    }

    public static PropData GetPropData(int id)
    {
        return propDatas[id];
    }

    public static HeroData GetHeroData(HeroId id)
    {
        return heroDatas[id];
    }

    public static int GetSoldierPower(SoldierId id)
    {
        return soldierPowers[id];
    }

    public static EventData GetEventData(RandomEventType type)
    {
        return eventDatas[type];
    }

    public static NPCCityData GetNPCCityData(int cityNo)
    {
        return npcCityDatas[cityNo];
    }

    /// <summary>
    /// This returns the live object, so callers share it with Load. Before Load it is the empty one
    /// created with the field.
    /// </summary>
    public static AttackCityRewardDatas GetAttackCityRewardDatas()
    {
        return attackCityRewardDatas;
    }
}
