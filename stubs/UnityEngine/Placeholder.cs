/*
 * Stand-in for Unity: assets and the engine parts that only render or play (no renderer or
 * sound here). Resources.Load reads text assets from the shipped Resources folder and gives
 * blank placeholders, named after their path, for prefabs, sprites and clips (missing art).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class AudioClip : Object
    {
        /// <summary>A blank clip is silent but as long as the longest event wait in the code (5 s),
        /// so that each event's own WaitTime decides how long it shows.</summary>
        public float length { get { return 5f; } }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
        public byte[] bytes { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = true; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public static class AudioListener
    {
        public static bool pause;
        public static float volume = 1f;
    }

    /// <summary>The scene's UI root; only a scene holds one (GetComponent does not add it).</summary>
    public class Canvas : Behaviour
    {
        public int sortingOrder;
    }

    public class Camera : Behaviour
    {
        public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
        private static readonly string[] _textExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", "" };

        internal static void ClearCache() { _cache.Clear(); }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(GameObject));
        }

        public static Object Load(string path, Type type)
        {
            string key = type.Name + ":" + path;
            if (_cache.TryGetValue(key, out var cached)) return cached;
            Object asset;
            if (type == typeof(TextAsset))
            {
                string file = _textExtensions.Select(e => Path.Combine(Runtime.ResourcesPath, path + e)).FirstOrDefault(File.Exists);
                if (file == null) return null;
                var bytes = File.ReadAllBytes(file);
                asset = new TextAsset { bytes = bytes, text = System.Text.Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF') };
            }
            else if (type == typeof(GameObject))
            {
                asset = new GameObject(Path.GetFileName(path), true);
            }
            else
            {
                asset = (Object)Activator.CreateInstance(type, true);
            }
            asset.name = Path.GetFileName(path);
            _cache[key] = asset;
            return asset;
        }

        /// <summary>Text assets of a folder; for other types one placeholder per file there, else none.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Runtime.ResourcesPath, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta"))
                .Select(f => Load<T>(Path.Combine(path, Path.GetFileNameWithoutExtension(f)))).Where(a => a != null).ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }
}
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>Scene changes happen at the end of the frame; the player builds each scene's root.</summary>
    public static class SceneManager
    {
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { Runtime.LoadScene(sceneName, mode); }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Runtime.UnloadScene(sceneName);
            return new AsyncOperation { isDone = true };
        }
    }
}
