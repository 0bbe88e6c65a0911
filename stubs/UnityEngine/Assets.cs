// Stand-in for the Unity engine: assets and media (Resources, JsonUtility, TextAsset, Sprite, AudioClip, Texture2D, AudioSource, Animation, ScreenCapture).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Material : Object
    {
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }

        /// <summary>No encoder here: the plain RGB bytes of a blank image of this size.</summary>
        public byte[] EncodeToJPG()
        {
            return new byte[width * height * 3];
        }
    }

    public static class ScreenCapture
    {
        /// <summary>A blank texture of the screen's size (nothing is rendered).</summary>
        public static Texture2D CaptureScreenshotAsTexture()
        {
            return new Texture2D(Screen.width, Screen.height);
        }
    }

    public class AudioSource : Behaviour
    {
        private float _volume = 1f;

        public AudioClip clip { get; set; }

        /// <summary>Clamped to 0..1.</summary>
        public float volume
        {
            get { return _volume; }
            set { _volume = Mathf.Clamp01(value); }
        }

        /// <summary>True from Play (with a clip) until Stop; the stand-in's clips have no length.</summary>
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = !IsNull(clip);
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class Animation : Behaviour
    {
        /// <summary>True from Play until Stop.</summary>
        public bool isPlaying { get; private set; }

        public bool Play()
        {
            isPlaying = true;
            return true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    /// <summary>
    /// Loads by path without extension: a registered prefab gives its asset; otherwise a file under
    /// EngineLoop.ResourcesRoot: .json/.txt a TextAsset, .wav an AudioClip, .png a Sprite. Missing gives
    /// null. The same path gives the same object.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out Object cached))
            {
                return cached;
            }
            Object asset = (Object)EngineLoop.Prefab(path) ?? LoadFile(path);
            if (!(asset is null))
            {
                cache[path] = asset;
            }
            return asset;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = Load(path);
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        private static Object LoadFile(string path)
        {
            string file = Path.Combine(EngineLoop.ResourcesRoot, path);
            Object asset = null;
            if (File.Exists(file + ".json"))
            {
                asset = new TextAsset(File.ReadAllText(file + ".json"));
            }
            else if (File.Exists(file + ".txt"))
            {
                asset = new TextAsset(File.ReadAllText(file + ".txt"));
            }
            else if (File.Exists(file + ".wav"))
            {
                asset = new AudioClip();
            }
            else if (File.Exists(file + ".png"))
            {
                asset = new Sprite();
            }
            if (!(asset is null))
            {
                asset.name = Path.GetFileName(path);
            }
            return asset;
        }

        internal static void Clear()
        {
            foreach (Object asset in cache.Values)
            {
                asset.destroyed = true;
            }
            cache.Clear();
        }
    }

    /// <summary>JSON of public fields (System.Text.Json with fields included).</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }

        public static string ToJson(object obj)
        {
            return obj is null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);
        }
    }
}

namespace UnityEngine.Networking
{
    // Present only so `using UnityEngine.Networking;` compiles; the scripts call nothing in it.
    internal static class NamespaceAnchor
    {
    }
}
