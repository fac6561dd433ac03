// Stands in for UnityEngine's static services: Time (simulated game time), Debug (lines on standard
// output), Input, Screen, Application, PlayerPrefs (a JSON file in persistentDataPath), Caching, the
// HideInInspector/SerializeField attributes, and the stand-in's own settings (StandInSettings).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine;

public static class Time
{
    internal static double now;

    public static float time { get { return (float)now; } }
    public static float deltaTime { get { return ConsolePlayer.Step; } }
    /// <summary>
    /// This is the same simulated time as time, while Unity gives real elapsed time, which keeps
    /// running while the game is paused.
    /// </summary>
    public static float realtimeSinceStartup { get { return (float)now; } }
}

public static class Debug
{
    public static void Log(object message) { Console.Out.WriteLine(message); }
    public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + message); }
    public static void LogError(object message) { Console.Out.WriteLine("Error: " + message); }
}

public static class Input
{
    // true in the frame after a console command
    internal static bool pressed;

    public static int touchCount { get { return 0; } }
    public static bool anyKey { get { return pressed; } }
}

public static class Screen
{
    /// <summary>
    /// The size is fixed at 1280 by 720, while Unity reports the real window or display size.
    /// </summary>
    public static int width { get { return 1280; } }
    public static int height { get { return 720; } }
}

public enum UserAuthorization
{
    WebCam = 1,
    Microphone = 2
}

public static class Application
{
    /// <summary>
    /// The version is fixed here, while Unity returns the version set in the player settings.
    /// </summary>
    public static string version { get { return "1.0.0"; } }

    // setting dataPath, else a folder "data" beside the program
    public static string persistentDataPath
    {
        get
        {
            string path = StandInSettings.Get("dataPath");
            if (path.Length == 0)
            {
                path = Path.Combine(AppContext.BaseDirectory, "data");
            }
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static void Quit() { ConsolePlayer.Quitting = true; }
    public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { return new AsyncOperation(); }
    /// <summary>
    /// This is always true here, while Unity answers whether the user has granted the permission.
    /// </summary>
    public static bool HasUserAuthorization(UserAuthorization mode) { return true; }
}

public static class PlayerPrefs
{
    static Dictionary<string, string> prefs;
    static string file;

    static Dictionary<string, string> Prefs
    {
        get
        {
            string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (prefs == null || path != file)
            {
                file = path;
                prefs = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
            }
            return prefs;
        }
    }

    internal static void Forget() { prefs = null; }
    public static bool HasKey(string key) { return Prefs.ContainsKey(key); }

    public static int GetInt(string key)
    {
        string value;
        int result;
        return Prefs.TryGetValue(key, out value) && int.TryParse(value, out result) ? result : 0;
    }

    public static float GetFloat(string key, float defaultValue)
    {
        string value;
        float result;
        return Prefs.TryGetValue(key, out value) && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
    }

    public static string GetString(string key)
    {
        string value;
        return Prefs.TryGetValue(key, out value) ? value : "";
    }

    public static void SetInt(string key, int value) { SetString(key, value.ToString(CultureInfo.InvariantCulture)); }

    public static void SetFloat(string key, float value)
    {
        SetString(key, value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Each set writes the whole file at once, while Unity keeps changes in memory until Save or
    /// quit.
    /// </summary>
    public static void SetString(string key, string value)
    {
        Prefs[key] = value;
        Save();
    }

    public static void DeleteKey(string key)
    {
        Prefs.Remove(key);
        Save();
    }

    public static void Save()
    {
        Dictionary<string, string> values = Prefs;
        File.WriteAllText(file, JsonSerializer.Serialize(values));
    }
}

public static class Caching
{
    /// <summary>
    /// Nothing is cleared here, while Unity deletes its cached downloads.
    /// </summary>
    public static bool ClearCache() { return true; }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class HideInInspector : Attribute
{
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute
{
}

// A device/stand-in setting: environment variable BOOK_<key>, else line key=value of the Resources text
// asset "settings" ('#' starts a comment line), else "".
public static class StandInSettings
{
    static Dictionary<string, string> file;
    static readonly object sync = new object();

    public static string Get(string key)
    {
        string value = Environment.GetEnvironmentVariable("BOOK_" + key);
        if (value != null)
        {
            return value;
        }
        lock (sync)
        {
            if (file == null)
            {
                file = new Dictionary<string, string>();
                string path = Resources.FindFile("settings");
                foreach (string line in path == null ? new string[0] : File.ReadAllLines(path))
                {
                    string s = line.Trim();
                    int eq = s.IndexOf('=');
                    if (!s.StartsWith("#") && eq > 0)
                    {
                        file[s.Substring(0, eq).Trim()] = s.Substring(eq + 1).Trim();
                    }
                }
            }
            return file.TryGetValue(key, out value) ? value : "";
        }
    }
}
