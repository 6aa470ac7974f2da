// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are built by code the host
// registers (no scene files). LoadSceneAsync reports progress over frames, then builds the scene:
// its objects wake only once the whole scene is built, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static class SceneManager
    {
        static readonly Dictionary<int, Tuple<string, Action>> scenes = new Dictionary<int, Tuple<string, Action>>();
        static readonly HashSet<int> loaded = new HashSet<int>();
        static readonly List<Tuple<int, LoadSceneMode, SceneLoad>> pending = new List<Tuple<int, LoadSceneMode, SceneLoad>>();

        /// <summary>Host: registers the code that builds the scene with the given build index.</summary>
        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            scenes[buildIndex] = Tuple.Create(name, build);
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            return scenes.TryGetValue(buildIndex, out var s) ? new Scene { index = buildIndex, sceneName = s.Item1 } : default(Scene);
        }

        /// <summary>Nothing here reads the active scene, so this only tells whether the scene is loaded.</summary>
        public static bool SetActiveScene(Scene scene)
        {
            return scene.IsValid() && loaded.Contains(scene.buildIndex);
        }

        public static void LoadScene(int buildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Build(buildIndex, mode);
        }

        public static AsyncOperation LoadSceneAsync(int buildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new SceneLoad();
            pending.Add(Tuple.Create(buildIndex, mode, op));
            return op;
        }

        /// <summary>Each frame moves a pending load on by a tenth; at 0.9 it waits for activation, then builds.</summary>
        internal static void Progress()
        {
            foreach (var p in pending.ToArray())
            {
                var op = p.Item3;
                if (op.progress < 0.9f)
                {
                    op.progress = Math.Min(0.9f, op.progress + 0.1f);
                }
                else if (op.allowSceneActivation)
                {
                    pending.Remove(p);
                    Build(p.Item1, p.Item2);
                    op.Complete();
                }
            }
        }

        static void Build(int buildIndex, LoadSceneMode mode)
        {
            if (!scenes.TryGetValue(buildIndex, out var s))
            {
                Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                EngineHost.DestroyScene(go => !go.dontDestroyOnLoad);
                loaded.Clear();
            }
            var scene = new Scene { index = buildIndex, sceneName = s.Item1 };
            loaded.Add(buildIndex);
            var before = EngineHost.SceneForNewObjects;
            var built = new List<GameObject>();
            using (EngineHost.BuildingScope())
            {
                EngineHost.SceneForNewObjects = scene;
                int first = EngineHost.ObjectCount;
                s.Item2();
                built.AddRange(EngineHost.ObjectsFrom(first));
                EngineHost.SceneForNewObjects = before;
            }
            foreach (var go in built)
            {
                if (!go.destroyed && go.transform.parent == null)
                {
                    EngineHost.Awaken(go);
                }
            }
        }

        sealed class SceneLoad : AsyncOperation
        {
        }
    }
}
