// Stand-in for Unity's scene management (UnityEngine.SceneManagement) over scenes that the host
// registers by name and build index, each built by the host's builder.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        internal readonly string name;
        internal readonly int buildIndex;
        internal bool loaded;

        internal SceneData(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>
    /// The scene carries only buildIndex and IsValid, not the name, path or root objects of Unity's
    /// Scene.
    /// </summary>
    public struct Scene
    {
        internal SceneData data;
        public int buildIndex => data?.buildIndex ?? -1;
        public bool IsValid() => data != null && data.loaded;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, (int index, Action build)> registered = new Dictionary<string, (int, Action)>();
        static readonly List<SceneData> loaded = new List<SceneData>();
        static SceneData active;
        static string deferred;

        internal static SceneData ActiveData => active ?? EngineHost.DontDestroy;

        /// <summary>
        /// Gives an invalid scene while nothing is loaded, whereas Unity always has an active
        /// scene.
        /// </summary>
        public static Scene GetActiveScene() => new Scene { data = active };
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene { data = loaded.FirstOrDefault(s => s.buildIndex == buildIndex) };

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid()) return false;
            active = scene.data;
            return true;
        }

        /// <summary>Single mode, carried out at the end of the frame as Unity does.</summary>
        public static void LoadScene(string sceneName) => deferred = sceneName;

        internal static void Register(string name, int buildIndex, Action build) => registered[name] = (buildIndex, build);

        internal static void RunDeferred()
        {
            if (deferred == null) return;
            string name = deferred;
            deferred = null;
            LoadNow(name, LoadSceneMode.Single);
        }

        internal static Scene LoadNow(int buildIndex, LoadSceneMode mode) =>
            LoadNow(registered.First(r => r.Value.index == buildIndex).Key, mode);

        internal static Scene LoadNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData old in loaded.ToArray()) Unload(old);
            var scene = new SceneData(name, registered[name].index) { loaded = true };
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single || active == null) active = scene;
            EngineHost.Load(scene, registered[name].build);
            return new Scene { data = scene };
        }

        internal static void Unload(SceneData scene)
        {
            foreach (GameObject go in EngineHost.live.ToArray())
                if (go.transform.parent is null && go.rootScene == scene) Object.Destroy(go);
            EngineHost.Flush();
            scene.loaded = false;
            loaded.Remove(scene);
            if (active == scene) active = loaded.FirstOrDefault();
        }

        internal static void Clear()
        {
            registered.Clear();
            loaded.Clear();
            active = null;
            deferred = null;
        }
    }
}
