// Stand-in for the Unity engine API (not Unity's code): SceneManager over scenes the host registers as code.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string pendingScene;
        static AsyncOperation pendingOperation;

        // Host API: build creates the scene's objects; their Awakes run once the whole build is done.
        public static void Register(string name, Action build) => scenes[name] = build;

        // Outside a frame the scene loads at once; inside a frame it loads at the end of that frame.
        public static void LoadScene(string sceneName)
        {
            Check(sceneName);
            if (Engine.inFrame) { pendingScene = sceneName; pendingOperation = null; }
            else Load(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Check(sceneName);
            return new SceneLoad(sceneName);
        }

        static void Check(string sceneName)
        {
            if (sceneName == null || !scenes.ContainsKey(sceneName))
                throw new ArgumentException("Scene '" + sceneName + "' is not registered with SceneManager.Register.");
        }

        internal static void RunPending()
        {
            if (pendingScene == null) return;
            string name = pendingScene;
            AsyncOperation op = pendingOperation;
            pendingScene = null;
            pendingOperation = null;
            Load(name);
            if (op != null) { op.progress = 1f; op.isDone = true; }
        }

        // Destroys the old scene (all but DontDestroyOnLoad roots), then builds the new one with deferred Awakes.
        static void Load(string name)
        {
            foreach (GameObject go in Engine.allObjects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroy) Engine.DestroyNow(go);
            Engine.ProcessDestroys();
            Engine.BeginDefer();
            try { scenes[name](); }
            finally { Engine.EndDefer(); }
        }

        // Progress stops at 0.9 until allowSceneActivation; then the scene loads at the end of that frame.
        sealed class SceneLoad : AsyncOperation
        {
            readonly string scene;
            internal SceneLoad(string scene) { this.scene = scene; }

            internal override bool EndOfFrame()
            {
                if (progress < 0.9f) progress = 0.9f;
                if (!allowSceneActivation) return false;
                pendingScene = scene;
                pendingOperation = this;
                return true;
            }
        }
    }
}
