// Stand-in for the Unity engine's player loop (not Unity's code): a World is one running build, the
// server or a client, with its own scenes, objects, time, input, PlayerPrefs and values of every
// static field of the tracked assemblies. All worlds live in one process and are stepped in turn.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

[assembly: InternalsVisibleTo("Mirror")]

namespace UnityEngine {
    /// <summary>Static fields of a type marked so are shared by all worlds.</summary>
    [AttributeUsage(AttributeTargets.Class)] public class WorldSharedAttribute : Attribute { }

    public class World {
        /// <summary>
        /// Every frame advances time by this fixed step, whereas Unity's frame time varies.
        /// </summary>
        public const float deltaTime = 0.02f;
        public static World current;
        public static readonly List<World> all = new List<World>();
        /// <summary>Scenes by build index; the example builds them as Unity would load its scene files.</summary>
        public static readonly List<(string name, Action build)> buildScenes = new List<(string, Action)>();
        /// <summary>Runs at the end of every frame of every world (the network stand-in's update).</summary>
        public static Action lateUpdate;
        public static bool echo;
        static readonly List<FieldInfo> fields = new List<FieldInfo>();
        static object[] initial = new object[0];

        public readonly string name;
        public readonly bool batchMode;
        public readonly Input.Device input = new Input.Device();
        public readonly Dictionary<string, string> prefs = new Dictionary<string, string>();
        public readonly List<string> logs = new List<string>();
        public bool quit;
        public float time;
        internal int frame;
        internal readonly List<SceneData> scenes = new List<SceneData>();
        internal readonly SceneData dontDestroy = new SceneData("DontDestroyOnLoad", -1) { loaded = true };
        internal SceneData active, building;
        internal readonly List<Action> loads = new List<Action>();
        internal readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        readonly List<Action> inbox = new List<Action>();
        readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        readonly Context context;
        readonly object[] statics;

        /// <summary>Takes the static fields of these assemblies as per-world state; call before any world.</summary>
        public static void Track(params Assembly[] assemblies) {
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()))
                if (!type.ContainsGenericParameters && type != typeof(World) && !type.IsDefined(typeof(WorldSharedAttribute))
                    && !type.IsDefined(typeof(CompilerGeneratedAttribute)))
                    fields.AddRange(type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsLiteral && !f.IsInitOnly));
            initial = fields.Select(f => f.GetValue(null)).ToArray();
        }

        public World(string name, bool batchMode = false) {
            this.name = name;
            this.batchMode = batchMode;
            context = new Context(this);
            statics = (object[])initial.Clone();
            all.Add(this);
        }

        /// <summary>Delivers an action (a network message) to this world at the start of its next frame.</summary>
        public void Send(Action message) => inbox.Add(message);

        void Enter() {
            if (current == this) return;
            if (current != null) for (int i = 0; i < fields.Count; i++) current.statics[i] = fields[i].GetValue(null);
            current = this;
            for (int i = 0; i < fields.Count; i++) fields[i].SetValue(null, statics[i]);
        }

        /// <summary>Runs code inside this world, with its statics and its SynchronizationContext.</summary>
        public void Run(Action action) {
            var previous = SynchronizationContext.Current;
            Enter();
            SynchronizationContext.SetSynchronizationContext(context);
            try { action(); } finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        public T Run<T>(Func<T> func) {
            T result = default;
            Run(() => { result = func(); });
            return result;
        }

        /// <summary>One frame: input, Start, messages, awaited continuations, Update, coroutines and
        /// invokes, animations, triggers, late update, then deferred scene loads and destroys.</summary>
        public void Step() => Run(() => {
            if (quit) return;
            input.Begin();
            StartAll(Components());
            var messages = inbox.ToArray();
            inbox.Clear();
            foreach (var message in messages) Try(message);
            while (posted.TryDequeue(out var continuation)) Try(continuation);
            var components = Components();
            StartAll(components);
            foreach (var c in components) if (c is MonoBehaviour mb && mb.isActiveAndEnabled) mb.Send("Update");
            foreach (var c in components) c.Tick();
            Triggers(components);
            // lateUpdate is one static hook run at the end of each world's frame, not the
            // LateUpdate message Unity sends to each behaviour.
            Try(lateUpdate);
            time += deltaTime;
            frame++;
            var pending = loads.ToArray();
            loads.Clear();
            foreach (var load in pending) Try(load);
            foreach (var d in destroys.Where(d => d.at <= time).ToList()) {
                destroys.Remove(d);
                d.obj.DestroyNow();
            }
        });

        void StartAll(List<Component> components) {
            foreach (var c in components)
                if (c is MonoBehaviour mb && !mb.started && mb.isActiveAndEnabled && !mb.destroyed) {
                    mb.started = true;
                    mb.Send("Start");
                }
        }

        void Triggers(List<Component> components) {
            var colliders = components.OfType<Collider2D>().Where(c => c.enabled).ToList();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++) {
                    Collider2D a = colliders[i], b = colliders[j];
                    Bounds x = a.bounds, y = b.bounds;
                    // Overlap is judged on bounds boxes alone, and only OnTriggerStay2D is sent,
                    // on every frame of overlap; Unity tests the real collider shapes, needs a
                    // Rigidbody2D on one of the pair, and also sends OnTriggerEnter2D and
                    // OnTriggerExit2D.
                    if (!(a.isTrigger || b.isTrigger) || Mathf.Abs(x.center.x - y.center.x) > x.extents.x + y.extents.x
                        || Mathf.Abs(x.center.y - y.center.y) > x.extents.y + y.extents.y) continue;
                    foreach (var mb in a.gameObject.components.OfType<MonoBehaviour>().ToList()) if (a && b) mb.Send("OnTriggerStay2D", b);
                    foreach (var mb in b.gameObject.components.OfType<MonoBehaviour>().ToList()) if (a && b) mb.Send("OnTriggerStay2D", a);
                }
        }

        internal IEnumerable<SceneData> LoadedScenes => scenes.Append(dontDestroy);

        /// <summary>Every active object of the loaded scenes, parents first.</summary>
        internal List<GameObject> Objects() {
            var list = new List<GameObject>();
            void Walk(GameObject go) {
                if (go.destroyed || !go.activeSelf) return;
                list.Add(go);
                foreach (var child in go.transform.children.ToList()) Walk(child.gameObject);
            }
            foreach (var scene in LoadedScenes.ToList()) foreach (var root in scene.roots.ToList()) Walk(root);
            return list;
        }

        List<Component> Components() => Objects().SelectMany(go => go.components.ToList()).Where(c => !c.destroyed).ToList();

        internal void Load(int index, bool additive) {
            if (!additive) {
                foreach (var s in scenes) s.Unload();
                scenes.Clear();
                active = null;
            }
            var scene = new SceneData(buildScenes[index].name, index);
            building = scene;
            try { buildScenes[index].build(); } finally { building = null; }
            scene.loaded = true;
            scenes.Add(scene);
            active ??= scene;
            foreach (var root in scene.roots.ToList()) root.AwakeTree();
        }

        internal void Log(string text) {
            logs.Add(text);
            if (echo) Console.WriteLine($"[{name}] {text}");
        }

        internal static void Try(Action action) {
            try { action?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }

        class Context : SynchronizationContext {
            readonly World world;
            public Context(World world) { this.world = world; }
            public override void Post(SendOrPostCallback d, object state) => world.posted.Enqueue(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    internal class SceneData {
        public readonly string name;
        public readonly int buildIndex;
        public bool loaded;
        public readonly List<GameObject> roots = new List<GameObject>();
        public SceneData(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public void Unload() {
            loaded = false;
            foreach (var root in roots.ToList()) root.DestroyNow();
        }
    }
}
