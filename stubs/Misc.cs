// Stand-in for the Unity engine API (not Unity's code): Debug, Application, Screen, PlayerPrefs, and components that hold state only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Settable here so the host can choose; in Unity isDebugBuild is read-only and set by the
        /// build.
        /// </summary>
        public static bool isDebugBuild { get; set; }
        public static void Log(object message) => Console.Out.WriteLine(message == null ? "Null" : message.ToString());
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, LinuxPlayer }

    public static class Application
    {
        /// <summary>
        /// Settable and defaulting to a Windows player, unlike Unity, where platform is read-only
        /// and reports the running platform.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        /// <summary>
        /// A folder named data under the working directory, not the per-user folder Unity picks for
        /// each platform.
        /// </summary>
        public static string persistentDataPath { get; set; } = Path.GetFullPath("data");

        static bool quitting, cancelled, askedAgain;

        // Sends OnApplicationQuit to every live behaviour and quits unless one calls CancelQuit.
        // A Quit made from inside OnApplicationQuit runs another round once this one ends.
        public static void Quit()
        {
            if (quitting) { askedAgain = true; return; }
            quitting = true;
            try
            {
                do
                {
                    askedAgain = false;
                    cancelled = false;
                    foreach (MonoBehaviour mb in Engine.components.OfType<MonoBehaviour>().ToArray())
                        if (mb.awakened && !mb.destroyed && mb.gameObject.activeInHierarchy) Engine.Send(mb, "OnApplicationQuit");
                    if (!cancelled) { Engine.quitRequested = true; break; }
                } while (askedAgain);
            }
            finally { quitting = false; }
        }

        public static void CancelQuit() => cancelled = true;

        /// <summary>
        /// Only logs the URL, while Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        /// <summary>
        /// Fixed at 1920 by 1080 unless the host sets it, unlike Unity, where currentResolution
        /// reports the display's mode.
        /// </summary>
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080 };

        static (int width, int height, bool fullscreen)? pending;

        // As in Unity, the change takes effect when the current frame ends.
        public static void SetResolution(int width, int height, bool fullscreen) => pending = (width, height, fullscreen);

        internal static void EndFrame()
        {
            if (pending is (int w, int h, bool f)) { width = w; height = h; fullScreen = f; }
            pending = null;
        }
    }

    // Kept in <persistentDataPath>/PlayerPrefs.txt, one "key<TAB>type<TAB>value" line per key, written on every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, (char type, string value)> prefs;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, (char type, string value)> Prefs
        {
            get
            {
                if (prefs != null && loadedFrom == FilePath) return prefs;
                prefs = new Dictionary<string, (char, string)>();
                loadedFrom = FilePath;
                if (File.Exists(loadedFrom))
                    foreach (string line in File.ReadAllLines(loadedFrom))
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length == 3 && parts[1].Length == 1) prefs[parts[0]] = (parts[1][0], parts[2]);
                    }
                return prefs;
            }
        }

        static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i', out string s) ? int.Parse(s, inv) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, 'f', out string s) ? float.Parse(s, inv) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key, 's', out string s) ? s : defaultValue;
        public static void SetInt(string key, int value) => Set(key, 'i', value.ToString(inv));
        public static void SetFloat(string key, float value) => Set(key, 'f', value.ToString("R", inv));
        public static void SetString(string key, string value) => Set(key, 's', value ?? "");
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }

        public static void Save()
        {
            Dictionary<string, (char type, string value)> all = Prefs;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, all.Select(p => p.Key + "\t" + p.Value.type + "\t" + p.Value.value));
        }

        static bool Get(string key, char type, out string value)
        {
            bool found = Prefs.TryGetValue(key, out (char type, string value) entry) && entry.type == type;
            value = found ? entry.value : null;
            return found;
        }

        static void Set(string key, char type, string value)
        {
            Prefs[key] = (type, value);
            Save();
        }
    }

    // ---- assets and components that hold state only (nothing is drawn) ----

    public class Sprite : Object
    {
        public Sprite(string name) { _name = name; }
    }

    public class Material : Object { }

    public class Font : Object
    {
        public Material material { get; set; }
        public Font() : this("") { }
        public Font(string name) { _name = name; material = new Material { name = name }; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor anchor { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        [NonSerialized] bool _playing;

        public bool isPlaying => _playing;
        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p._playing = true; }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            // stopBehavior is ignored: no particles exist here, so there is nothing to clear or
            // let fade.
            foreach (ParticleSystem p in Systems(withChildren)) p._playing = false;
        }

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }

    public class Animator : Behaviour
    {
        [NonSerialized] internal bool stopped;
        public void Stop() => stopped = true;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour { }
}
