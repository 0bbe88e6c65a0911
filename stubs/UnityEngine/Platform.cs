// Stand-in for the Unity engine: platform services (Input, Application, Screen, PlayerPrefs, Debug, AndroidJavaObject/Class).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxEditor = 16,
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    /// <summary>Read by the scripts; set by the tests and Main through the Set* methods (the stand-in's own).</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly HashSet<int> buttonsHeld = new HashSet<int>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static TouchPhase? touch;

        public static bool multiTouchEnabled { get; set; } = true;

        /// <summary>
        /// Unity reports every finger on the screen, but this stub knows at most one touch, so it
        /// gives only 0 or 1, and multiTouchEnabled never changes that.
        /// </summary>
        public static int touchCount
        {
            get { return touch.HasValue ? 1 : 0; }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return buttonsHeld.Contains(button);
        }

        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float value) ? value : 0f;
        }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchCount)
            {
                throw new ArgumentException("Index out of bounds.");
            }
            return new Touch { phase = touch.Value };
        }

        /// <summary>GetKeyDown(key) is true until the end of the next frame.</summary>
        public static void SetKeyDown(KeyCode key)
        {
            keysDown.Add(key);
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (down)
            {
                buttonsHeld.Add(button);
            }
            else
            {
                buttonsHeld.Remove(button);
            }
        }

        /// <summary>Kept until changed.</summary>
        public static void SetAxis(string name, float value)
        {
            axes[name] = value;
        }

        /// <summary>null: no touch; otherwise one touch in that phase.</summary>
        public static void SetTouch(TouchPhase? phase)
        {
            touch = phase;
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
        }

        internal static void Clear()
        {
            keysDown.Clear();
            buttonsHeld.Clear();
            axes.Clear();
            touch = null;
            multiTouchEnabled = true;
        }
    }

    public static class Application
    {
        private static string dataPath;

        /// <summary>
        /// Unity's platform is read-only and names the platform that is actually running. Here it
        /// can be set, starts as Android, and isEditor follows whatever it is set to.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

        public static bool isEditor
        {
            get
            {
                return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor
                    || platform == RuntimePlatform.LinuxEditor;
            }
        }

        /// <summary>A fresh empty temporary folder after each reset (created on first use).</summary>
        public static string persistentDataPath
        {
            get { return dataPath ??= Directory.CreateTempSubdirectory("unity-data-").FullName; }
        }

        public static string identifier { get; set; } = "com.example.puzzle";

        /// <summary>The stand-in's own record of OpenURL calls.</summary>
        public static List<string> OpenedUrls { get; } = new List<string>();

        /// <summary>
        /// Unity hands the URL to the system to open. This stub only appends it to OpenedUrls.
        /// </summary>
        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
        }

        internal static void Reset()
        {
            platform = RuntimePlatform.Android;
            identifier = "com.example.puzzle";
            OpenedUrls.Clear();
            if (dataPath != null && Directory.Exists(dataPath))
            {
                Directory.Delete(dataPath, true);
            }
            dataPath = null;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Unity's Screen.width and height are read-only and report the real display. Here they can
        /// be set and start at 1080 by 1920.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    /// <summary>Kept in memory; a key read as another type than it was stored with gives the default.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static void DeleteAll()
        {
            values.Clear();
        }

        /// <summary>
        /// Unity writes the preferences to disk here. This stub keeps them only in memory, so Save
        /// does nothing.
        /// </summary>
        public static void Save()
        {
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    /// <summary>A Java object reached through JNI. The base has no Java object behind it, so every call throws.</summary>
    public class AndroidJavaObject
    {
        public virtual void Call(string methodName, params object[] args)
        {
            throw new InvalidOperationException("No Java object to call " + methodName + " on.");
        }

        public virtual T Call<T>(string methodName, params object[] args)
        {
            throw new InvalidOperationException("No Java object to call " + methodName + " on.");
        }
    }

    /// <summary>A Java class; its static fields come from the stand-in's registry.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        private static readonly Dictionary<(string, string), object> statics = new Dictionary<(string, string), object>();
        private readonly string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        public T GetStatic<T>(string fieldName)
        {
            if (!statics.TryGetValue((className, fieldName), out object value))
            {
                throw new InvalidOperationException("No static field " + className + "." + fieldName + ".");
            }
            return (T)value;
        }

        /// <summary>The stand-in's own: what GetStatic answers for that class and field.</summary>
        public static void RegisterStatic(string className, string fieldName, object value)
        {
            statics[(className, fieldName)] = value;
        }

        internal static void ClearStatics()
        {
            statics.Clear();
        }
    }
}
