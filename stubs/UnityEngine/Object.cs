// Stand-in for Unity's object model (not Unity's code): objects, components, transforms, MonoBehaviour
// lifecycle and coroutines, prefabs and Instantiate. A GameObject made while no scene is loaded or
// being built belongs to no scene: it is a prefab, and never wakes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        internal bool destroyed;
        string objectName = "";

        public string name {
            get => this is Component c ? c.gameObject.objectName : objectName;
            set { if (this is Component c) c.gameObject.objectName = value; else objectName = value; }
        }

        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        public static void Destroy(Object obj, float t = 0f) {
            if (obj) World.current.destroys.Add((obj, World.current.time + t));
        }

        internal virtual void DestroyNow() => destroyed = true;

        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).MoveTo(World.current.dontDestroy);

        public static T[] FindObjectsOfType<T>() where T : Object => World.current.Objects().SelectMany(go => go.components).OfType<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, position, rotation);

        static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object {
            var source = (original as Component)?.gameObject ?? (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            var root = Copy(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component c) CopyFields(c, pair.Value, map);
            if (parent) {
                // Only the parent's position offsets the copy in this stub; Unity also applies the
                // parent's rotation and scale, so the copy keeps its local pose under the parent.
                root.transform.position += parent.position;
                root.transform.SetParent(parent);
            } else root.MoveTo(World.current.building ?? World.current.active);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            root.AwakeTree();
            return (T)map[original];
        }

        static GameObject Copy(GameObject source, Dictionary<Object, Object> map) {
            var go = new GameObject(source.name, false) { tag = source.tag };
            go.SetActiveSilently(source.activeSelf);
            go.transform.position = source.transform.position;
            go.transform.rotation = source.transform.rotation;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components.Skip(1)) map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var child in source.transform.children) Copy(child.gameObject, map).transform.SetParent(go.transform);
            return go;
        }

        /// <summary>Copies what Unity serializes: public or [SerializeField] fields that are not readonly;
        /// references inside the copied hierarchy point at the copies, lists and arrays are new.</summary>
        static void CopyFields(object source, object target, Dictionary<Object, Object> map) {
            foreach (var f in SerializedFields(source.GetType())) f.SetValue(target, Map(f.GetValue(source), map));
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type) {
            for (var t = type; t != typeof(Component) && t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)))) yield return f;
        }

        static object Map(object value, Dictionary<Object, Object> map) {
            switch (value) {
                case Object o: return map.TryGetValue(o, out var copy) ? copy : o;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Map(a.GetValue(i), map), i);
                    return array;
                case IList l when value.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in l) list.Add(Map(item, map));
                    return list;
                // Any other value is handed back as the same reference. A field holding an
                // instance of a plain [Serializable] class is therefore shared between the
                // original and the clone. Unity serializes such a class inline, so each clone gets
                // its own copy.
                default: return value;
            }
        }

        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = "New Game Object") : this(name, true) { }

        internal GameObject(string name, bool place) {
            this.name = name;
            Attach(new Transform());
            if (place) MoveTo(World.current?.building ?? World.current?.active);
        }

        public Transform transform => (Transform)components[0];
        public SceneManagement.Scene scene => new SceneManagement.Scene(Root.sceneData);
        GameObject Root => transform.parent ? transform.parent.gameObject.Root : this;
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        bool Awake => Root.sceneData != null && Root.sceneData.loaded && activeInHierarchy;

        /// <summary>
        /// This setter sends only Awake, and only to components not yet woken; Unity also sends
        /// OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) {
            activeSelf = value;
            if (value) AwakeTree();
        }

        internal void SetActiveSilently(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) {
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (Awake) c.DoAwake();
            return c;
        }

        public bool CompareTag(string value) => tag == value;

        public static GameObject Find(string name) => World.current.Objects().FirstOrDefault(go => go.name == name);

        internal Component Attach(Component c) {
            c.go = this;
            components.Add(c);
            foreach (var f in SerializedFields(c.GetType()))
                if (f.FieldType == typeof(string) && f.GetValue(c) == null) f.SetValue(c, "");
            return c;
        }

        internal void MoveTo(SceneData scene) {
            if (transform.parent) transform.SetParent(null);
            sceneData?.roots.Remove(this);
            sceneData = scene;
            scene?.roots.Add(this);
        }

        internal void AwakeTree() {
            if (!Awake) return;
            foreach (var c in components.ToList()) if (!c.awoken) c.DoAwake();
            foreach (var child in transform.children.ToList()) child.gameObject.AwakeTree();
        }

        internal override void DestroyNow() {
            if (destroyed) return;
            base.DestroyNow();
            foreach (var c in components) c.destroyed = true;
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyNow();
            MoveTo(null);
        }
    }

    public class Component : Object {
        internal GameObject go;
        internal bool awoken;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public bool CompareTag(string value) => go.CompareTag(value);

        internal void DoAwake() {
            awoken = true;
            OnAwake();
        }

        internal virtual void OnAwake() { }
        internal virtual void Tick() { }
    }

    public class Transform : Component, IEnumerable {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 worldPosition;
        /// <summary>
        /// Rotation is a plain field in this stub, so setting it neither turns nor moves the
        /// children, as Unity's does.
        /// </summary>
        public Quaternion rotation = Quaternion.identity;

        /// <summary>World position; moving a transform moves its children with it.</summary>
        public Vector3 position {
            get => worldPosition;
            set {
                var delta = value - worldPosition;
                worldPosition = value;
                foreach (var child in children) child.position += delta;
            }
        }

        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// An object unparented with null ends up in no scene in this stub, whether it was a root
        /// or a child, while Unity makes it a root of its scene.
        /// </summary>
        public void SetParent(Transform parent) {
            if (parentTransform) parentTransform.children.Remove(this);
            else gameObject.MoveTo(null);
            parentTransform = parent;
            parent?.children.Add(this);
        }

        public void SetSiblingIndex(int index) {
            var list = parentTransform?.children;
            // A root object keeps its place in this stub, while Unity reorders the scene's roots.
            if (list == null) return;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class Behaviour : Component {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal bool started;
        readonly List<Coroutine> routines = new List<Coroutine>();
        readonly List<(string method, float next, float rate)> repeats = new List<(string, float, float)>();

        public Coroutine StartCoroutine(IEnumerator routine) {
            var c = new Coroutine { routine = routine };
            routines.Add(c);
            c.Resume(this);
            return c;
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate) => repeats.Add((methodName, World.current.time + time, repeatRate));
        public void CancelInvoke(string methodName) => repeats.RemoveAll(r => r.method == methodName);

        internal override void OnAwake() => Send("Awake");

        internal override void Tick() {
            float now = World.current.time;
            for (int i = 0; i < repeats.Count; i++)
                if (repeats[i].next <= now) {
                    var r = repeats[i];
                    repeats[i] = (r.method, r.next + r.rate, r.rate);
                    Send(r.method);
                }
            foreach (var c in routines.ToList())
                if (!destroyed && c.wakeFrame <= World.current.frame && c.wakeTime <= now) c.Resume(this);
        }

        internal void Finish(Coroutine c) => routines.Remove(c);

        /// <summary>Calls a method by name if this behaviour has one, as Unity's messages do; an exception is logged.</summary>
        internal void Send(string methodName, params object[] args) {
            var key = (GetType(), methodName);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            if (method == null) return;
            try { method.Invoke(this, args); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    public class Coroutine {
        internal IEnumerator routine;
        internal float wakeTime;
        internal int wakeFrame;

        internal void Resume(MonoBehaviour owner) {
            bool more;
            try { more = routine.MoveNext(); } catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { owner.Finish(this); return; }
            wakeFrame = World.current.frame + 1;
            // Any yielded value other than WaitForSeconds waits just one frame in this stub,
            // including a nested IEnumerator, a Coroutine or an AsyncOperation; Unity waits for
            // that work to finish.
            wakeTime = routine.Current is WaitForSeconds w ? World.current.time + w.seconds : 0f;
        }
    }

    public class WaitForSeconds {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation {
        public bool isDone { get; internal set; }
    }

    public class ScriptableObject : Object {
        /// <summary>
        /// The new object gets no Awake or OnEnable in this stub, unlike Unity's CreateInstance,
        /// which sends both.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }
}
