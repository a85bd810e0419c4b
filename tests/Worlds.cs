using System;
using System.Linq;
using System.Reflection;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Fresh worlds for each test, started and stepped by the example's own code.</summary>
public abstract class Worlds {
    protected World server, a, b;

    protected Worlds() => World.all.Clear();

    protected static T On<T>(World world, Func<T> func) => world.Run(func);
    protected static void On(World world, Action action) => world.Run(action);
    /// <summary>Steps until the condition holds, at most the given simulated seconds; paced, each frame
    /// waits 5 ms of real time, so that the start countdown's Task.Delay ends within the bound.</summary>
    protected static bool Until(Func<bool> done, float seconds = 30f, bool paced = true) {
        for (float t = 0; t < seconds; t += World.deltaTime) {
            if (done()) return true;
            Step();
            if (paced) System.Threading.Thread.Sleep(5);
        }
        return done();
    }
    protected static void Step(int frames = 1) => Game.Step(frames);

    /// <summary>A private field of the game's code, as the inspector shows it.</summary>
    protected static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

    protected static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();
    protected static string Text(string name) => Find<Text>(name).text;
    protected static bool Logged(World world, string text) => world.logs.Any(l => l.Contains(text));

    protected static void Press(World world, params KeyCode[] keys) {
        world.input.keys.UnionWith(keys);
        Step();
        world.input.keys.ExceptWith(keys);
        Step();
    }

    protected static bool Connected(World client) => On(client, () => NetworkClient.active && Player.localPlayer && LobbyUI.instance);

    protected void Connect() {
        server = Game.Start("server", batchMode: true);
        a = Game.Start("a");
        b = Game.Start("b");
        Assert.True(Until(() => Connected(a) && Connected(b)));
    }

    protected static string MatchID(World client) => On(client, () => Player.localPlayer.matchID);

    protected static string Host(World client) {
        On(client, () => LobbyUI.instance.HostGame());
        Assert.True(Until(() => MatchID(client).Length == 5));
        return MatchID(client);
    }

    protected static void Join(World client, string id) => On(client, () => {
        Get<InputField>(LobbyUI.instance, "joinMatchInupt").text = id;
        LobbyUI.instance.JoinGame();
    });

    protected static int Entries(World client) => On(client, () => Get<Transform>(LobbyUI.instance, "playersUI").childCount);

    /// <summary>a hosts, b joins: both in one match with both entries.</summary>
    protected string Lobby() {
        Connect();
        var id = Host(a);
        Join(b, id);
        Assert.True(Until(() => Entries(a) == 2 && Entries(b) == 2));
        return id;
    }

    /// <summary>A started match: each client has its controller, HQ and first generator.</summary>
    protected void Match() {
        Lobby();
        On(a, () => LobbyUI.instance.BeginGame());
        Assert.True(Until(() => Ready(a) && Ready(b), 60f));
    }

    static bool Ready(World client) => On(client, () => PlayerControler.localInstance && HudManager.instance
        && Get<Generator[]>(PlayerControler.localInstance, "generatos")[0] && PlayerControler.localInstance.damageable.Count >= 4);

    /// <summary>The screen point over a world point for the local player's camera.</summary>
    protected static Vector3 Screen(Vector3 world) {
        var camera = Get<Camera>(PlayerControler.localInstance, "myCamera");
        float pixels = UnityEngine.Screen.height / (2f * camera.orthographicSize);
        return new Vector3(UnityEngine.Screen.width / 2f + (world.x - camera.transform.position.x) * pixels,
            UnityEngine.Screen.height / 2f + (world.y - camera.transform.position.y) * pixels);
    }
}
