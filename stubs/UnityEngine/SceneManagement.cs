// Stand-in for Unity's scene management (not Unity's code): scenes by build index (built by the
// example), loads that take effect at the end of the frame, created and unloaded scenes.
using System;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public struct Scene {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        public int buildIndex => data?.buildIndex ?? -1;
        public bool IsValid() => data != null && data.loaded;
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => data?.GetHashCode() ?? 0;
    }

    public static class SceneManager {
        static World World => UnityEngine.World.current;

        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) {
            var operation = new AsyncOperation();
            var world = World;
            world.loads.Add(() => {
                world.Load(sceneBuildIndex, mode == LoadSceneMode.Additive);
                operation.isDone = true;
            });
            return operation;
        }

        public static Scene CreateScene(string sceneName) {
            var scene = new SceneData(sceneName, -1) { loaded = true };
            World.scenes.Add(scene);
            return new Scene(scene);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) {
            var scene = World.scenes.Find(s => s.name == sceneName);
            // Unlike Unity, which unloads a scene over later frames, this destroys its objects at
            // once and returns an operation that is already done.
            World.scenes.Remove(scene);
            scene?.Unload();
            return new AsyncOperation { isDone = true };
        }

        public static Scene GetSceneAt(int index) => new Scene(World.scenes[index]);
        public static Scene GetActiveScene() => new Scene(World.active);
        public static Scene GetSceneByName(string name) => new Scene(World.scenes.Find(s => s.name == name));
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(World.scenes.Find(s => s.buildIndex == buildIndex));

        public static bool SetActiveScene(Scene scene) {
            if (!scene.IsValid()) return false;
            World.active = scene.data;
            return true;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) {
            if (!scene.IsValid()) throw new ArgumentException("Invalid scene");
            go.MoveTo(scene.data);
        }
    }
}
