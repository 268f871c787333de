// Stand-in for Unity's engine (not Unity): Time, Application, SystemInfo, Screen, Input, Debug and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public class Time
    {
        public static float deltaTime => Engine.inFixedUpdate ? fixedDeltaTime : Engine.frameDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time => (float)(Engine.inFixedUpdate ? Engine.fixedTime : Engine.time);
        public static float fixedTime => (float)Engine.fixedTime;
        public static float realtimeSinceStartup => (float)Engine.time;
    }

    /// <summary>
    /// Unity's value for reachability over a carrier data network is not declared here.
    /// </summary>
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2,
    }

    /// <summary>
    /// Only four of Unity's many languages are declared.
    /// </summary>
    public enum SystemLanguage
    {
        Chinese = 6, English = 10, ChineseSimplified = 40, ChineseTraditional = 41,
    }

    public class Application
    {
        public delegate void LowMemoryCallback();

        public static event LowMemoryCallback lowMemory;

        internal static void CallLowMemory()
        {
            LowMemoryCallback handler = lowMemory;
            if (handler != null)
            {
                handler();
            }
        }

        public static int targetFrameRate { get; set; } = -1;
        public static bool isEditor => EngineHost.isEditor;
        public static NetworkReachability internetReachability => EngineHost.internetReachability;
        public static SystemLanguage systemLanguage => EngineHost.systemLanguage;

        public static string dataPath
        {
            // This is the application's base directory with no trailing separator, unlike Unity,
            // where dataPath is the game data folder (the Assets folder in the editor). Resources
            // looks under it for a Resources folder.
            get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
        }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(EngineHost.persistentDataPath);
                return EngineHost.persistentDataPath;
            }
        }
    }

    public sealed class SystemInfo
    {
        public static int graphicsShaderLevel => EngineHost.graphicsShaderLevel;
        public static int systemMemorySize => EngineHost.systemMemorySize;
        public static string deviceUniqueIdentifier => EngineHost.deviceUniqueIdentifier;
    }

    public sealed class Screen
    {
        public static Resolution currentResolution => EngineHost.currentResolution;
        public static int width => EngineHost.currentResolution.width;
        public static int height => EngineHost.currentResolution.height;
    }

    public class Input
    {
        static readonly HashSet<int> held = new HashSet<int>();

        /// <summary>
        /// Only buttons set through SetMouseButton count as held, whereas Unity reads the real
        /// mouse.
        /// </summary>
        public static bool GetMouseButton(int button)
        {
            return held.Contains(button);
        }

        internal static void SetMouseButton(int button, bool down)
        {
            if (down)
            {
                held.Add(button);
            }
            else
            {
                held.Remove(button);
            }
        }

        internal static void Clear()
        {
            held.Clear();
        }
    }

    public class Debug
    {
        /// <summary>
        /// Messages go to standard output and standard error rather than to Unity's console and
        /// log.
        /// </summary>
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    // Kept in memory and written to a small file in persistentDataPath by Save.
    public class PlayerPrefs
    {
        static Dictionary<string, object> data;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, object> Data
        {
            get
            {
                if (data == null)
                {
                    data = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            string[] p = line.Split(' ');
                            if (p.Length != 3)
                            {
                                continue;
                            }
                            string key = Uri.UnescapeDataString(p[1]), v = Uri.UnescapeDataString(p[2]);
                            data[key] = p[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
                                : p[0] == "f" ? (object)float.Parse(v, CultureInfo.InvariantCulture) : v;
                        }
                    }
                }
                return data;
            }
        }

        internal static void Drop()
        {
            data = null;
        }

        static T Get<T>(string key, T defaultValue)
        {
            object v;
            return Data.TryGetValue(key, out v) && v is T t ? t : defaultValue;
        }

        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static float GetFloat(string key) => Get(key, 0f);
        public static void SetInt(string key, int value) => Data[key] = value;
        public static void SetFloat(string key, float value) => Data[key] = value;

        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, object> kv in Data)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                lines.Add(type + " " + Uri.EscapeDataString(kv.Key) + " " + Uri.EscapeDataString(v));
            }
            File.WriteAllLines(FilePath, lines);
        }
    }
}
