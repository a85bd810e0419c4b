// Stand-in for Unity's engine services and built-in components (not Unity's code): time, input,
// logging, application, PlayerPrefs, camera, rendering, legacy animation, audio and 2D colliders.
// They draw and play nothing; they keep the values the game sets so that a test can read them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; }

    public static class Time {
        public static float deltaTime => World.deltaTime;
    }

    public enum KeyCode { None, Return, KeypadEnter, UpArrow, DownArrow, LeftShift, LeftAlt, Alpha1, Alpha2, Alpha3, A, E, G, P, Q, R, S, W, Mouse0, Mouse1, Mouse2 }

    public static class Input {
        /// <summary>The input device of a world: keys and mouse buttons held, mouse position and scroll,
        /// read at the start of the next frame.</summary>
        public class Device {
            public readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
            public Vector3 mousePosition;
            public float scroll;
            internal HashSet<KeyCode> now = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();
            internal void Begin() { before = now; now = new HashSet<KeyCode>(keys); }
        }

        static Device Current => World.current.input;
        public static Vector3 mousePosition => Current.mousePosition;
        public static bool GetKey(KeyCode key) => Current.now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Current.now.Contains(key) && !Current.before.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !Current.now.Contains(key) && Current.before.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// Any axis name other than "Mouse ScrollWheel" gives 0 in this stub, where Unity reads the
        /// axes set up in its Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? Current.scroll : 0f;
    }

    public static class Debug {
        public static void Log(object message) => Write(message?.ToString());
        public static void LogWarning(object message) => Write("Warning: " + message);
        public static void LogException(Exception e) => Write($"Exception: {e.GetType().Name}: {e.Message}\n{e.StackTrace}");
        static void Write(string text) {
            if (World.current != null) World.current.Log(text);
            else Console.WriteLine(text);
        }
    }

    public static class Application {
        public static bool isBatchMode => World.current.batchMode;
        /// <summary>
        /// Quit only sets a flag on the world in this stub, where Unity's player exits.
        /// </summary>
        public static void Quit() => World.current.quit = true;
    }

    public static class Screen {
        /// <summary>
        /// The screen size is fixed at 1920 by 1080 in this stub, while Unity reports the real
        /// screen or window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class PlayerPrefs {
        /// <summary>
        /// Prefs live only in the current world's memory in this stub, where Unity saves them to
        /// disk between runs.
        /// </summary>
        public static string GetString(string key, string defaultValue = "") => World.current.prefs.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => World.current.prefs[key] = value;
    }

    public enum CursorMode { Auto }
    public class Texture2D : Object { }
    public class Sprite : Object { }

    public static class Cursor {
        public static Texture2D texture;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Cursor.texture = texture;
    }

    public class Camera : Behaviour {
        public float orthographicSize = 5f;

        /// <summary>The active camera tagged MainCamera.</summary>
        public static Camera main => World.current.Objects().Where(go => go.CompareTag("MainCamera"))
            .Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled);

        /// <summary>Orthographic: screen pixels around the screen centre, orthographicSize units to half the height.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) {
            // This mapping ignores the camera's rotation and projection mode, unlike Unity's,
            // which uses the camera's full transform and projection matrix.
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            var p = transform.position;
            return new Vector3(p.x + (position.x - Screen.width / 2f) * unitsPerPixel, p.y + (position.y - Screen.height / 2f) * unitsPerPixel, p.z + position.z);
        }
    }

    public class Renderer : Component {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class LineRenderer : Renderer {
        public Color startColor = Color.white, endColor = Color.white;
        public Vector3[] positions = new Vector3[2];
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public void SetPositions(Vector3[] points) => Array.Copy(points, positions, Math.Min(points.Length, positions.Length));
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class TextMesh : Component {
        public string text = "";
        public Color color = Color.white;
    }

    public class ParticleSystem : Component {
        public Color startColor = Color.white;
        public bool isPlaying;
        public MainModule main => new MainModule { system = this };
        public void Play() => isPlaying = true;

        public struct MainModule {
            internal ParticleSystem system;
            public Color startColor { get => system.startColor; set => system.startColor = value; }
        }
    }

    public class AnimationEvent {
        public float time;
        public string functionName;
        public int intParameter;
    }

    public class AnimationClip : Object {
        public float length = 1f;
        public bool loop;
        public List<AnimationEvent> events = new List<AnimationEvent>();
    }

    /// <summary>Legacy animation: plays its clip once or looping; the clip's events call their method
    /// (with the int argument) on every MonoBehaviour of the object.</summary>
    public class Animation : Behaviour {
        public AnimationClip clip;
        public bool playAutomatically = true;
        float position = -1f;
        public bool isPlaying => position >= 0f;

        public bool Play() {
            if (clip == null) return false;
            position = 0f;
            return true;
        }

        public void Stop() => position = -1f;

        internal override void OnAwake() {
            if (playAutomatically) Play();
        }

        internal override void Tick() {
            if (!isPlaying || !enabled) return;
            float from = position, to = position + Time.deltaTime;
            foreach (var e in clip.events.ToList())
                if (e.time > from && e.time <= to || clip.loop && e.time + clip.length > from && e.time + clip.length <= to)
                    foreach (var mb in gameObject.components.OfType<MonoBehaviour>().ToList()) mb.Send(e.functionName, e.intParameter);
            position = to < clip.length ? to : clip.loop ? to - clip.length : -1f;
        }
    }

    public class AudioSource : Behaviour {
        public bool mute, isPlaying;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public static class AudioListener {
        public static float volume = 1f;
    }

    public class Collider2D : Behaviour {
        public bool isTrigger;
        /// <summary>
        /// The bounds use this size as it is, with no offset, scale or rotation, all of which
        /// Unity's collider bounds take into account.
        /// </summary>
        public Vector2 size = new Vector2(1, 1);
        /// <summary>Axis-aligned box of the given size around the object.</summary>
        public Bounds bounds => new Bounds(transform.position, size);
    }

    public class BoxCollider2D : Collider2D { }
}
