// Stand-in for the game's server (a game's server is not rebuilt): each route answers with the reply
// recorded for it, from the replies file or from tests; it computes nothing.
using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

public static class GameServer
{
    public static List<KeyValuePair<string, JsonObject>> Sent = new List<KeyValuePair<string, JsonObject>>();
    static Dictionary<string, List<string>> replies = new Dictionary<string, List<string>>();
    static Dictionary<string, int> used = new Dictionary<string, int>();
    static List<Action> pending = new List<Action>();

    public static bool HasPending { get { return pending.Count > 0; } }

    // The reply arrives on the next frame; a route's list of replies is used in order, the last
    // one repeating.
    public static void Request(string route, JsonObject msg, Action<JsonObject> onReply)
    {
        Console.WriteLine("request " + route + " " + msg);
        Sent.Add(new KeyValuePair<string, JsonObject>(route, msg));
        List<string> list;
        if (!replies.TryGetValue(route, out list))
        {
            Console.WriteLine("no reply for " + route);
            return;
        }
        int n;
        used.TryGetValue(route, out n);
        used[route] = n + 1;
        JsonObject reply = (JsonObject)SimpleJson.SimpleJson.DeserializeObject(list[Math.Min(n, list.Count - 1)]);
        pending.Add(() => onReply(reply));
    }

    // A JSON object: route -> reply, or route -> list of replies.
    public static void LoadReplies(string json)
    {
        foreach (KeyValuePair<string, object> e in (JsonObject)SimpleJson.SimpleJson.DeserializeObject(json))
        {
            Add(e.Key, e.Value);
        }
    }

    public static void SetReply(string route, string replyJson)
    {
        Add(route, SimpleJson.SimpleJson.DeserializeObject(replyJson));
    }

    static void Add(string route, object reply)
    {
        JsonArray list = reply as JsonArray;
        replies[route] = list != null ? list.ConvertAll(x => x.ToString()) : new List<string> { reply.ToString() };
        used.Remove(route);
    }

    public static void Reset()
    {
        Sent.Clear();
        replies.Clear();
        used.Clear();
        pending.Clear();
    }

    internal static void Deliver()
    {
        Action[] now = pending.ToArray();
        pending.Clear();
        foreach (Action a in now) { EngineHost.Guard(a); }
    }
}
