using System;
using System.IO;
using System.Linq;
using SimpleJson;
using UnityEngine;
using Xunit;

// The engine is one shared state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Test helper: a fresh engine, the server replies of stubs/GameServer/replies.json with the given
/// ones over them (route, reply JSON, route, reply JSON ...), the game's scene root, run until idle.
/// </summary>
public static class TestScene
{
    public static GameObject Start(params string[] routeReplies)
    {
        EngineHost.Reset();
        GameServer.LoadReplies(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "replies.json")));
        for (int i = 0; i + 1 < routeReplies.Length; i += 2)
        {
            GameServer.SetReply(routeReplies[i], routeReplies[i + 1]);
        }
        GameObject root = EngineHost.CreateSceneRoot();
        EngineHost.RunUntilIdle();
        return root;
    }

    // The login's server time in replies.json (ms).
    public const long T0 = 1700000000000;

    public static AttackCityUI UI
    {
        get { return UISystem.Instance.attackCityUI; }
    }

    // Single quotes stand for double quotes in the tests' inline JSON.
    public static string J(string s)
    {
        return s.Replace('\'', '"');
    }

    public static void Run(params string[] commands)
    {
        foreach (string c in commands)
        {
            EngineHost.Execute(c);
        }
    }

    public static JsonObject Sent(string route)
    {
        return GameServer.Sent.LastOrDefault(p => p.Key == route).Value;
    }

    // The confirm dialog's text while it is shown, else null.
    public static string Dialog()
    {
        ConfirmDialog d = UISystem.Instance.confirmDialog;
        return d.gameObject.activeSelf ? d.textLabel.text : null;
    }
}
