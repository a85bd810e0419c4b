// Stand-in for the Mirror networking library (not Mirror's code), between worlds of one process:
// connections, spawning with match-based observers, SyncVars and hooks, and [Command], [ClientRpc]
// and [TargetRpc] calls routed by Lib.Harmony prefixes (there is no weaver). Messages are actions
// delivered at the receiver's next frame; objects travel as net ids.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Mirror {
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { public bool requiresAuthority = true; }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class TargetRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }

    /// <summary>A list kept on the server.</summary>
    public class SyncList<T> : List<T> { }

    public class NetworkConnection {
        public readonly int connectionId;
        internal readonly World client;
        public NetworkIdentity identity;
        internal readonly HashSet<NetworkIdentity> observing = new HashSet<NetworkIdentity>();
        internal NetworkConnection(int connectionId, World client) { this.connectionId = connectionId; this.client = client; }

        /// <summary>Sends to this connection's world, dropped there once it has left this connection.</summary>
        internal void Send(Action message) {
            int id = connectionId;
            client.Send(() => { if (NetworkClient.active && NetworkClient.connectionId == id) message(); });
        }
    }

    public class NetworkIdentity : Component {
        public uint netId;
        internal bool isServer, isClient, isLocalPlayer, hasAuthority;
        internal NetworkConnection owner;
        internal string assetName;
        internal IEnumerable<NetworkBehaviour> Behaviours => gameObject.components.OfType<NetworkBehaviour>();
    }

    public class NetworkMatch : MonoBehaviour {
        public Guid matchId;
    }

    public class NetworkBehaviour : MonoBehaviour {
        internal Dictionary<FieldInfo, object> sent;
        internal NetworkIdentity identity => GetComponent<NetworkIdentity>();
        public bool isServer => identity?.isServer == true;
        public bool isClient => identity?.isClient == true;
        public bool isClientOnly => isClient && !isServer;
        public bool isLocalPlayer => identity?.isLocalPlayer == true;
        public bool hasAuthority => identity?.hasAuthority == true;
        public NetworkConnection connectionToClient => identity?.owner;
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStopServer() { }

        static readonly Dictionary<Type, FieldInfo[]> syncFields = new Dictionary<Type, FieldInfo[]>();

        internal FieldInfo[] SyncFields() {
            if (!syncFields.TryGetValue(GetType(), out var fields))
                syncFields[GetType()] = fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsDefined(typeof(SyncVarAttribute))).ToArray();
            return fields;
        }

        /// <summary>On a client: sets a SyncVar and calls its hook when the value differs.</summary>
        internal void SetSyncVar(FieldInfo field, object value) {
            var old = field.GetValue(this);
            if (Equals(old, value)) return;
            field.SetValue(this, value);
            CallHook(field, old, value);
        }

        internal void CallHook(FieldInfo field, object old, object value) {
            var hook = field.GetCustomAttribute<SyncVarAttribute>().hook;
            if (hook != null) Remote.Invoke(this, GetType().GetMethod(hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), old, value);
        }
    }

    [WorldShared]
    static class Net {
        internal static World server;
        internal static int lastConnection;
        internal static World Server => World.all.Contains(server) && !server.quit ? server : null;
    }

    public static class NetworkServer {
        public static bool active;
        static Dictionary<uint, NetworkIdentity> spawned;
        static Dictionary<int, NetworkConnection> connections;
        static uint lastNetId;
        internal static Dictionary<uint, NetworkIdentity> Spawned => spawned ??= new Dictionary<uint, NetworkIdentity>();
        internal static Dictionary<int, NetworkConnection> Connections => connections ??= new Dictionary<int, NetworkConnection>();

        internal static void Listen() {
            active = true;
            Net.server = World.current;
            World.lateUpdate ??= Update;
        }

        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null) {
            var id = obj.GetComponent<NetworkIdentity>() ?? obj.AddComponent<NetworkIdentity>();
            id.netId = ++lastNetId;
            id.isServer = true;
            id.owner = ownerConnection;
            id.assetName = obj.name.Replace("(Clone)", "");
            Spawned[id.netId] = id;
            foreach (var nb in id.Behaviours) nb.sent = nb.SyncFields().ToDictionary(f => f, f => f.GetValue(nb));
            foreach (var conn in Connections.Values) if (Sees(conn, id)) Show(conn, id);
        }

        public static void Destroy(GameObject obj) {
            var id = obj.GetComponent<NetworkIdentity>();
            if (id && Spawned.Remove(id.netId)) {
                foreach (var nb in id.Behaviours.ToList()) World.Try(nb.OnStopServer);
                foreach (var conn in Connections.Values) if (conn.observing.Contains(id)) Hide(conn, id);
            }
            Object.Destroy(obj);
        }

        /// <summary>A connection sees its own objects, objects without a NetworkMatch, and objects of its player's match.</summary>
        static bool Sees(NetworkConnection conn, NetworkIdentity id) {
            var match = id.GetComponent<NetworkMatch>();
            var own = conn.identity?.GetComponent<NetworkMatch>();
            return id.owner == conn || match == null || own != null && own.matchId == match.matchId;
        }

        static void Show(NetworkConnection conn, NetworkIdentity id) {
            conn.observing.Add(id);
            uint netId = id.netId;
            string asset = id.assetName;
            var position = id.transform.position;
            bool owner = id.owner == conn, local = conn.identity == id;
            var state = id.Behaviours.SelectMany(nb => nb.SyncFields().Select(f => (f, f.GetValue(nb)))).ToList();
            conn.Send(() => NetworkClient.OnSpawn(netId, asset, position, owner, local, state));
        }

        static void Hide(NetworkConnection conn, NetworkIdentity id) {
            conn.observing.Remove(id);
            uint netId = id.netId;
            conn.Send(() => NetworkClient.OnDespawn(netId));
        }

        internal static IEnumerable<NetworkConnection> Observers(NetworkIdentity id) => Connections.Values.Where(c => c.observing.Contains(id)).ToList();

        internal static void OnConnect(int connectionId, World client) {
            var conn = Connections[connectionId] = new NetworkConnection(connectionId, client);
            var player = Object.Instantiate(NetworkManager.singleton.playerPrefab);
            conn.identity = player.AddComponent<NetworkIdentity>();
            Spawn(player, conn);
            Debug.Log($"Connection {connectionId} connected, player spawned");
        }

        internal static void OnDisconnect(int connectionId) {
            if (!Connections.TryGetValue(connectionId, out var conn)) return;
            foreach (var id in Spawned.Values.Where(i => i.owner == conn).OrderBy(i => i == conn.identity).ToList()) Destroy(id.gameObject);
            Connections.Remove(connectionId);
        }

        internal static void OnCommand(int connectionId, uint netId, MethodInfo method, object[] args) {
            if (!Connections.TryGetValue(connectionId, out var conn) || !Spawned.TryGetValue(netId, out var id) || !id) return;
            if (method.GetCustomAttribute<CommandAttribute>().requiresAuthority && id.owner != conn) {
                Debug.LogWarning($"Command {method.Name} dropped: connection {connectionId} does not own {id.name}");
                return;
            }
            Remote.Invoke(id.GetComponent(method.DeclaringType), method, Remote.Unwire(args));
        }

        /// <summary>Each server frame: changed SyncVars run their hooks here and go to the observers, then observers are re-checked.</summary>
        static void Update() {
            if (!active) return;
            foreach (var id in Spawned.Values.ToList()) {
                if (!id) continue;
                var changes = new List<(FieldInfo, object)>();
                foreach (var nb in id.Behaviours)
                    foreach (var f in nb.SyncFields()) {
                        object old = nb.sent[f], value = f.GetValue(nb);
                        if (Equals(old, value)) continue;
                        nb.sent[f] = value;
                        changes.Add((f, value));
                        nb.CallHook(f, old, value);
                    }
                uint netId = id.netId;
                if (changes.Count > 0) foreach (var conn in Observers(id)) conn.Send(() => NetworkClient.OnSync(netId, changes));
            }
            foreach (var conn in Connections.Values)
                foreach (var id in Spawned.Values.Where(i => i).ToList())
                    if (Sees(conn, id) != conn.observing.Contains(id)) {
                        if (conn.observing.Contains(id)) Hide(conn, id);
                        else Show(conn, id);
                    }
        }
    }

    public static class NetworkClient {
        public static bool active;
        internal static int connectionId;
        static Dictionary<uint, NetworkIdentity> spawned;
        static Dictionary<string, GameObject> prefabs;
        internal static Dictionary<uint, NetworkIdentity> Spawned => spawned ??= new Dictionary<uint, NetworkIdentity>();

        /// <summary>Connects to the server world if one runs: loads the online scene, and the server spawns the player.</summary>
        internal static void Connect(NetworkManager manager) {
            var server = Net.Server;
            if (active || server == null) return;
            active = true;
            int id = connectionId = ++Net.lastConnection;
            prefabs = manager.spawnPrefabs.Append(manager.playerPrefab).ToDictionary(p => p.name);
            var world = World.current;
            Debug.Log("Connecting to the server");
            SceneManager.LoadScene(manager.onlineScene);
            server.Send(() => NetworkServer.OnConnect(id, world));
        }

        internal static void Disconnect(NetworkManager manager) {
            if (!active) return;
            active = false;
            int id = connectionId;
            Net.Server?.Send(() => NetworkServer.OnDisconnect(id));
            foreach (var netId in Spawned.Keys.ToList()) OnDespawn(netId);
            SceneManager.LoadScene(manager.offlineScene);
        }

        internal static void OnSpawn(uint netId, string asset, Vector3 position, bool owner, bool local, List<(FieldInfo field, object value)> state) {
            var go = Object.Instantiate(prefabs[asset], position, Quaternion.identity);
            var id = go.AddComponent<NetworkIdentity>();
            id.netId = netId;
            id.isClient = true;
            id.hasAuthority = owner;
            id.isLocalPlayer = local;
            Spawned[netId] = id;
            Apply(id, state);
            foreach (var nb in id.Behaviours.ToList()) World.Try(nb.OnStartClient);
        }

        internal static void OnDespawn(uint netId) {
            if (!Spawned.Remove(netId, out var id) || !id) return;
            foreach (var nb in id.Behaviours.ToList()) World.Try(nb.OnStopClient);
            Object.Destroy(id.gameObject);
        }

        internal static void OnSync(uint netId, List<(FieldInfo field, object value)> changes) {
            if (Spawned.TryGetValue(netId, out var id) && id) Apply(id, changes);
        }

        static void Apply(NetworkIdentity id, List<(FieldInfo field, object value)> changes) {
            foreach (var (field, value) in changes) ((NetworkBehaviour)id.GetComponent(field.DeclaringType)).SetSyncVar(field, value);
        }

        internal static void OnRpc(uint netId, MethodInfo method, object[] args) {
            if (!Spawned.TryGetValue(netId, out var id) || !id) return;
            Remote.delivering = method;
            try { Remote.Invoke(id.GetComponent(method.DeclaringType), method, Remote.Unwire(args)); } finally { Remote.delivering = null; }
        }
    }

    public class NetworkManager : MonoBehaviour {
        public static NetworkManager singleton;
        public GameObject playerPrefab;
        public List<GameObject> spawnPrefabs = new List<GameObject>();
        public int offlineScene, onlineScene = 1;

        void Awake() {
            if (singleton) {
                Destroy(gameObject);
                return;
            }
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>A batch-mode (headless) build starts the server.</summary>
        void Start() {
            if (Application.isBatchMode && singleton == this) StartServer();
        }

        public void StartServer() {
            NetworkServer.Listen();
            SceneManager.LoadScene(onlineScene);
        }

        public void StartClient() => NetworkClient.Connect(this);
        public void StopClient() => NetworkClient.Disconnect(this);
    }

    /// <summary>Routes remote calls: patched before any game code runs.</summary>
    public static class Remote {
        internal static MethodInfo delivering;

        public static void Patch(Assembly game) {
            var harmony = new Harmony("mirror.stand-in");
            var prefix = new HarmonyMethod(typeof(Remote).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic));
            foreach (var m in game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                if (m.IsDefined(typeof(CommandAttribute)) || m.IsDefined(typeof(ClientRpcAttribute)) || m.IsDefined(typeof(TargetRpcAttribute)))
                    harmony.Patch(m, prefix);
        }

        /// <summary>A command runs on the server, and from a client is sent there; an RPC from the server
        /// goes to the observers (ClientRpc) or the owner (TargetRpc) and runs only there.</summary>
        static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args) {
            var method = (MethodInfo)__originalMethod;
            var nb = (NetworkBehaviour)__instance;
            if (delivering == method) {
                delivering = null;
                return true;
            }
            var command = method.GetCustomAttribute<CommandAttribute>();
            if (command != null && NetworkServer.active) return true;
            var id = nb.identity;
            if (!id || id.netId == 0) {
                Debug.LogWarning($"{method.Name} dropped: {nb.name} is not spawned");
                return false;
            }
            uint netId = id.netId;
            var args = __args.Select(Wire).ToArray();
            if (command != null) {
                if (command.requiresAuthority && !id.hasAuthority) Debug.LogWarning($"Command {method.Name} dropped: no authority over {nb.name}");
                else if (NetworkClient.active) {
                    int conn = NetworkClient.connectionId;
                    Net.Server?.Send(() => NetworkServer.OnCommand(conn, netId, method, args));
                }
            } else if (NetworkServer.active) {
                var targets = method.IsDefined(typeof(TargetRpcAttribute)) ? new[] { id.owner }.Where(c => c != null) : NetworkServer.Observers(id);
                foreach (var conn in targets) conn.Send(() => NetworkClient.OnRpc(netId, method, args));
            }
            return false;
        }

        class Ref {
            internal uint netId;
            internal Type component;
        }

        static object Wire(object value) {
            switch (value) {
                case List<GameObject> list: return list.Select(Wire).ToList();
                case GameObject go: return go ? new Ref { netId = go.GetComponent<NetworkIdentity>()?.netId ?? 0 } : null;
                case Component c: return c ? new Ref { netId = c.GetComponent<NetworkIdentity>()?.netId ?? 0, component = c.GetType() } : null;
                default: return value;
            }
        }

        /// <summary>Object arguments arrive as this world's copy, or null where it has none.</summary>
        internal static object[] Unwire(object[] args) => args.Select(Unwire).ToArray();

        static object Unwire(object value) {
            switch (value) {
                case List<object> list: return list.Select(v => (GameObject)Unwire(v)).ToList();
                case Ref r:
                    var spawned = NetworkServer.active ? NetworkServer.Spawned : NetworkClient.Spawned;
                    if (!spawned.TryGetValue(r.netId, out var id) || !id) return null;
                    return r.component == null ? id.gameObject : id.GetComponent(r.component);
                default: return value;
            }
        }

        /// <summary>Calls a method; an exception is logged and the world goes on.</summary>
        internal static void Invoke(object target, MethodInfo method, params object[] args) {
            try { method.Invoke(target, args); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }
}
