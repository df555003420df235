// Stand-in for Unity's SceneManager: the host registers each scene by name with the code that builds
// its objects (Unity would read the scene file); loading replaces the objects not kept on load.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();

        /// <summary>Host hook: build makes the scene's objects; their Awake runs once all exist.</summary>
        public static void RegisterScene(string name, Action build)
        {
            s_scenes[name] = build;
        }

        /// <summary>Loads on the next frame, as Unity does.</summary>
        public static void LoadScene(string sceneName)
        {
            Load(sceneName, 0.9f);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return Load(sceneName, 0f);
        }

        static AsyncOperation Load(string sceneName, float progress)
        {
            Action build;
            if (sceneName == null || !s_scenes.TryGetValue(sceneName, out build))
            {
                Debug.LogError(string.Format("Scene '{0}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.", sceneName));
                return null;
            }
            return new SceneLoad(build, progress);
        }

        /// <summary>Reads over a few frames, waits at 0.9 while activation is held, then activates.</summary>
        sealed class SceneLoad : AsyncOperation
        {
            readonly Action m_build;

            internal SceneLoad(Action build, float progress)
            {
                m_build = build;
                m_progress = progress;
                allowSceneActivation = true;
            }

            internal override void Tick()
            {
                if (m_progress < 0.9f)
                {
                    m_progress = Math.Min(0.9f, m_progress + 0.3f);
                    return;
                }
                if (!allowSceneActivation)
                    return;
                foreach (GameObject go in Engine.s_objects.ToArray())
                    if (go.transform.parent == null && !go.m_keepOnLoad)
                        Engine.DestroyNow(go);
                Engine.s_deferAwake++;
                try
                {
                    m_build();
                }
                finally
                {
                    Engine.s_deferAwake--;
                    m_progress = 1f;
                    m_isDone = true;
                    Engine.AwakeDeferred();
                }
            }
        }
    }
}
