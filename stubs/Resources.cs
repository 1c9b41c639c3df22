// Stand-in for the Unity engine API (not Unity's code): Resources over host-registered assets and files, TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        // Host API: the directory that holds <path>.txt and <path>.wav files.
        public static string folder;

        static readonly Dictionary<string, Func<Object>> registered = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        // Host API: build runs once, on first load, inside the asset context (its GameObjects are prefabs).
        public static void Register(string path, Func<Object> build)
        {
            registered[path] = build;
            cache.Remove(path);
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (registered.ContainsKey(path))
            {
                Object asset = Cached(path, () => BuildAsset(path));
                if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
            }
            if (folder == null) return null;
            string file = Path.Combine(folder, path);
            // Only .txt files become TextAssets and only .wav files become AudioClips in this
            // stub; Unity's Resources also loads other imported files, such as .bytes or .json as
            // TextAssets and .ogg or .mp3 as AudioClips.
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && File.Exists(file + ".txt"))
                return Cached(path + ".txt", () => new TextAsset(File.ReadAllText(file + ".txt")) { name = Path.GetFileName(path) });
            if (systemTypeInstance.IsAssignableFrom(typeof(AudioClip)) && File.Exists(file + ".wav"))
                return Cached(path + ".wav", () => ReadWav(file + ".wav", Path.GetFileName(path)));
            return null;
        }

        // The request is done at the end of the frame it was made in.
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest(Load(path, type));

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(cache))
                if (ReferenceEquals(pair.Value, assetToUnload)) cache.Remove(pair.Key);
        }

        static Object Cached(string key, Func<Object> make)
        {
            if (!cache.TryGetValue(key, out Object asset) || asset == null) cache[key] = asset = make();
            return asset;
        }

        static Object BuildAsset(string path)
        {
            Engine.assetDepth++;
            try
            {
                Object asset = registered[path]();
                if (asset != null) asset.name = path.Substring(path.LastIndexOf('/') + 1);
                return asset;
            }
            finally { Engine.assetDepth--; }
        }

        // Reads 8-bit (unsigned) or 16-bit (signed) PCM WAV data into interleaved floats.
        static AudioClip ReadWav(string file, string name)
        {
            byte[] b = File.ReadAllBytes(file);
            int channels = 1, frequency = 44100, bits = 16;
            float[] data = new float[0];
            for (int pos = 12; pos + 8 <= b.Length;)
            {
                string id = Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4), body = pos + 8;
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(b, body + 2);
                    frequency = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToInt16(b, body + 14);
                }
                else if (id == "data")
                {
                    int count = Math.Min(size, b.Length - body) / (bits / 8);
                    data = new float[count];
                    for (int i = 0; i < count; i++)
                        data[i] = bits == 8 ? (b[body + i] - 128) / 128f : BitConverter.ToInt16(b, body + 2 * i) / 32768f;
                }
                pos = body + size + (size & 1);
            }
            return new AudioClip(name, data, channels, frequency);
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
        public override string ToString() => text;
    }
}
