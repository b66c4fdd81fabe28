/*
 * Keeps settings as strings in a dictionary that is read from the file on first use. Typed getters
 * parse the stored string, falling back to defaultPrefs and then to an empty string, and numbers
 * use the invariant culture both ways. Set removes line breaks so each value stays on one line,
 * and Save rewrites the whole file from memory. PreferenceDefault turns each default into a string
 * that the getters can parse.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class PreferenceDefault
{
    public string stringValue;

    public PreferenceDefault(object value)
    {
        // For example, 0.8f becomes "0.8" and true becomes "True", which bool.TryParse reads back.
        stringValue = System.Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}

// The player's settings, kept in <persistent data path>/preferences.txt as "key=value" lines.
// Set* change them in memory; they reach the file on Save() (or Set* with save = true).
public static class PreferencesManager
{
    public const string locale = "locale";
    public const string fullscreen = "fullscreen";
    public const string resScale = "resScale";
    public const string bloom = "bloom";
    public const string vignette = "vignette";
    public const string replays = "replays";
    public const string screenShake = "screenShake";
    public const string vibration = "vibration";
    public const string customPhrases = "customPhrases";
    public const string effectsVolume = "effectsVolume";
    public const string musicVolume = "musicVolume";
    public const string netRegion = "netRegion";
    public const string netPort = "netPort";
    public const string lastIP = "lastIP";
    public const string tutorialComplete = "tutorialComplete";

    public static Dictionary<string, PreferenceDefault> defaultPrefs = new Dictionary<string, PreferenceDefault> {
        { locale, new PreferenceDefault(string.Empty) },
        { fullscreen, new PreferenceDefault(true) },
        { resScale, new PreferenceDefault(2) },
        { bloom, new PreferenceDefault(true) },
        { vignette, new PreferenceDefault(true) },
        { replays, new PreferenceDefault(true) },
        { screenShake, new PreferenceDefault(true) },
        { vibration, new PreferenceDefault(true) },
        { customPhrases, new PreferenceDefault(false) },
        { effectsVolume, new PreferenceDefault(1f) },
        { musicVolume, new PreferenceDefault(0.8f) },
        { netRegion, new PreferenceDefault("BEST") },
        { netPort, new PreferenceDefault(7777) },
        { lastIP, new PreferenceDefault(string.Empty) },
        { tutorialComplete, new PreferenceDefault(false) }
    };

    /// <summary>
    /// Null until Prefs() first runs, which also sets prefsPath.
    /// </summary>
    static Dictionary<string, string> prefs;
    static string prefsPath;

    public static bool GetBool(string key)
    {
        bool value;
        // Missing or unparsable text reads as false.
        return bool.TryParse(Get(key), out value) && value;
    }

    public static int GetInt(string key)
    {
        int value;
        // If parsing fails, value stays 0, so stored text such as "abc" reads as 0 and not as the
        // default.
        int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        return value;
    }

    public static float GetFloat(string key)
    {
        float value;
        // As with GetInt, unparsable text gives 0f rather than the default.
        float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        return value;
    }

    public static string GetString(string key)
    {
        return Get(key);
    }

    public static void SetBool(string key, bool value, bool save)
    {
        Set(key, value.ToString(), save);
    }

    public static void SetInt(string key, int value, bool save)
    {
        Set(key, value.ToString(CultureInfo.InvariantCulture), save);
    }

    public static void SetFloat(string key, float value, bool save)
    {
        // The "R" format round-trips, so GetFloat reads back exactly the value that was stored.
        Set(key, value.ToString("R", CultureInfo.InvariantCulture), save);
    }

    /// <summary>
    /// The only setter where save defaults to false.
    /// </summary>
    public static void SetString(string key, string value, bool save = false)
    {
        Set(key, value, save);
    }

    public static void RestoreDefault(string key)
    {
        // With the key gone, Get falls back to defaultPrefs; the file changes only on the next
        // Save.
        Prefs().Remove(key);
    }

    public static void Save()
    {
        List<string> lines = new List<string>();
        // Prefs() runs before the write and sets prefsPath; only keys that were set are written,
        // not the defaults.
        foreach (KeyValuePair<string, string> pref in Prefs()) {
            lines.Add(pref.Key + "=" + pref.Value);
        }
        File.WriteAllLines(prefsPath, lines.ToArray());
    }

    static string Get(string key)
    {
        string value;
        if (Prefs().TryGetValue(key, out value)) {
            return value;
        }
        PreferenceDefault preferenceDefault;
        return defaultPrefs.TryGetValue(key, out preferenceDefault) ? preferenceDefault.stringValue : string.Empty;
    }

    static void Set(string key, string value, bool save)
    {
        // A null value becomes empty, and removing CR and LF keeps a value from spilling into a
        // line that Prefs() would read as another key.
        Prefs()[key] = (value ?? string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
        if (save) {
            Save();
        }
    }

    // Loaded from the file on first use, and again whenever the persistent data path changes.
    static Dictionary<string, string> Prefs()
    {
        string path = Path.Combine(Application.persistentDataPath, "preferences.txt");
        // Reloading replaces the dictionary, so unsaved changes are lost if the path changes.
        if (prefs == null || path != prefsPath) {
            prefs = new Dictionary<string, string>();
            prefsPath = path;
            if (File.Exists(path)) {
                foreach (string line in File.ReadAllLines(path)) {
                    int split = line.IndexOf('=');
                    // Lines with no '=' or a leading '=' are skipped; the value keeps any later
                    // '=', and a repeated key keeps its last line.
                    if (split > 0) {
                        prefs[line.Substring(0, split)] = line.Substring(split + 1);
                    }
                }
            }
        }
        return prefs;
    }
}
