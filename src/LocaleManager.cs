/*
 * A single instance loads string tables from JSON text resources named "strings." plus the locale,
 * keeps the EN table as a fallback, and serves lookups by key and subkey. Initialize loads EN as
 * the default first, then switches to a locale from the command line or saved preferences if that
 * locale is supported. Every locale load also reloads shuffled insult and tip lists, which
 * GetInsult and GetTip walk through in a cycle. Insults can come from a user-editable text file in
 * the game folder instead of the resource.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DORVOMEX;
using MiniJSON;

public class LocaleManager : MonoBehaviour {
	public static LocaleManager shared = null;
	
	/// <summary>
	/// SetLocale ignores any locale not listed here.
	/// </summary>
	public string[] supportedLocales = { "EN" };
	public static string locale { get; private set; }
	
	/// <summary>
	/// strings holds the active locale's table, and defaults holds the table captured when EN was
	/// loaded as the default.
	/// </summary>
	Dictionary<string, Dictionary<string, string>> strings;
	Dictionary<string, Dictionary<string, string>> defaults;
	
	public static string YES { get { return Value("ui", "yes"); } }
	public static string NO { get { return Value("ui", "no"); } }
	public static string ON { get { return Value("ui", "on"); } }
	public static string OFF { get { return Value("ui", "off"); } }
	
	public static string[] insults;
	public static int insultIndex;
	
	public static string[] tips;
	public static int tipIndex;
	
	string customPhrasesPath = "custom_phrases.txt";
	
	void Awake() {
	    if (shared == null) {
	        shared = this;
	        Initialize();
	    } else if (shared != this) {
	        Destroy(gameObject);
	    }
	}
	
	public void Initialize() {
		customPhrasesPath = Tools.GamePath() + Path.DirectorySeparatorChar + customPhrasesPath;
		
		// Loading EN with isDefault fills defaults before any lookup. savePreference is false so
		// startup does not overwrite the user's saved locale.
		SetLocale("EN", false, true);
		
		string commandLineLocale = Tools.GetCommandLineArgument("-locale");
		string savedLocale = PreferencesManager.GetString(PreferencesManager.locale);
		
		// A command-line locale takes precedence over the saved one.
		if (!string.IsNullOrEmpty(commandLineLocale)) {
			SetLocale(commandLineLocale, true, false);
		}
		else if (!string.IsNullOrEmpty(savedLocale)) {
			SetLocale(savedLocale, true, false);
		}
	}
	
	/// <summary>
	/// Returns the non-empty values under the key. The active locale's subtable replaces the
	/// default subtable as a whole instead of merging per subkey, and an unknown key yields an
	/// empty array.
	/// </summary>
	public static string[] Values(string key = "") {
		var allValues = new List<string>();
		var stringsToTrim = new Dictionary<string, string>();
		
		if (shared.defaults.ContainsKey(key)) {
			stringsToTrim = shared.defaults[key];
		}
		
		if (shared.strings.ContainsKey(key)) {
			stringsToTrim = shared.strings[key];
		}
		
		var values = stringsToTrim.Values.ToArray();
		
		for (int i = 0; i < values.Length; i++) {
			if (!string.IsNullOrEmpty(values[i])) {
				allValues.Add(values[i]);
			}
		}
		
		return allValues.ToArray();
	}

	/// <summary>
	/// Without an instance, editor mode creates a hidden one, and otherwise the subkey itself is
	/// returned. The value falls back from "[---]" to the default entry and then to a non-empty
	/// active-locale entry, and FormatText is applied to the result.
	/// </summary>
	public static string Value(string key = "", string subkey = "", bool editorMode = false) {
		if (shared == null) {
			if (editorMode) {
				var localeGo = new GameObject("Locale Manager");
				shared = localeGo.AddComponent<LocaleManager>();
				shared.Initialize();
				localeGo.hideFlags = HideFlags.HideAndDontSave;
			}
			else {
				return subkey;
			}
		}
		
		string value = "[---]";
		
		if (shared.defaults.ContainsKey(key) && shared.defaults[key].ContainsKey(subkey)) {
			value = shared.defaults[key][subkey];
		}
		
		if (shared.strings.ContainsKey(key) && shared.strings[key].ContainsKey(subkey) && !string.IsNullOrEmpty(shared.strings[key][subkey])) {
			value = shared.strings[key][subkey];
		}
		
		return value.FormatText();
	}

	public void SetLocale(string newLocale, bool savePreference = true, bool isDefault = false) {
		if (!supportedLocales.Contains(newLocale)) return;
		
		locale = newLocale;
		
		if (savePreference) {
			PreferencesManager.SetString(PreferencesManager.locale, locale);
		}
		
		TextAsset localeAsset = (TextAsset)Resources.Load("strings." + newLocale);
		
		// Expects a two-level JSON object whose inner values are strings; the casts throw on any
		// other shape.
		var dict = Json.Deserialize(localeAsset.text) as Dictionary<string,object>;
		strings = new Dictionary<string, Dictionary<string, string>>();
		
		foreach (KeyValuePair<string, object> entry in dict) {
			strings.Add(entry.Key, new Dictionary<string, string>());
			
			foreach (KeyValuePair<string, object> subEntry in ((Dictionary<string,object>)entry.Value)) {
				strings[entry.Key].Add(subEntry.Key, (string)subEntry.Value);
			}
		}
		
		if (isDefault) {
			// Copies only the outer dictionary. Later loads assign a new dictionary to strings, so
			// defaults keeps the EN subtables.
			defaults = new Dictionary<string, Dictionary<string, string>>(strings);
		}

		LoadInsults();
		LoadTips();

		if (EventManager.shared != null) {
			EventManager.shared.TriggerEvent(Notifications.LocaleChangedEvent, new Hashtable {
				{ "locale", newLocale },
			});
		}
	}
	
	public void LoadInsults() {
		insultIndex = 0;

		// The instructions file is written on first run even when custom phrases are turned off.
		if (!File.Exists(customPhrasesPath)) {
			File.WriteAllText(customPhrasesPath, Value("ui", "customPhrasesInstructions"));
		}
		
		if (PreferencesManager.GetBool(PreferencesManager.customPhrases) && File.Exists(customPhrasesPath)) {
			insults = ShuffleFileToArray(customPhrasesPath, false);
			
			// An empty custom file, or custom phrases turned off, falls back to the built-in
			// insults for the locale.
			if (insults.Length > 0) {
				return;
			}
		}
		
		insults = ShuffleFileToArray("insults." + locale, true);
		
	}
	
	public void LoadTips() {
		tipIndex = 0;
		tips = ShuffleFileToArray("tips." + locale, true);
	}

	public static string[] ShuffleFileToArray(string file, bool isResource = true) {
		string fileContents = isResource ? (Resources.Load(file) as TextAsset).text : File.ReadAllText(file);
		
		char[] delimiters = new char[] { '\r', '\n' };
		// Splitting on both CR and LF with empty entries removed keeps CRLF line endings from
		// producing blank lines.
		string[] array = fileContents.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
		array.Shuffle();
		
		return array;
	}
	
	/// <summary>
	/// Returns entries in their shuffled order and restarts at 0 after the last; literal
	/// backslash-n sequences become newlines. Example: three insults are served at indices 0, 1, 2,
	/// 0.
	/// </summary>
	public static string GetInsult() {
		if (insults.Length == 0) return string.Empty;
		string insult = insults[insultIndex];
		insultIndex += 1;
		if (insultIndex > insults.Length-1) {
			insultIndex = 0;
		}
		return insult.Replace("\\n", "\n");
	}
	
	public static string GetTip() {
		if (tips.Length == 0) return string.Empty;
		string tip = tips[tipIndex];
		tipIndex += 1;
		if (tipIndex > tips.Length-1) {
			tipIndex = 0;
		}
		return tip.Replace("\\n", "\n");
	}
}
