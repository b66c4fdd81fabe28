/*
 * Loads the published characters, game modes, maps and planets once. It tracks enabled components
 * per type and keeps challenge progress on disk. The first instance to wake becomes the shared
 * one, and its Awake subscribes to EventManager's enable and disable notifications, which grow and
 * shrink objectLists until a later full scene load clears them. Map and planet lookups read
 * selection indices from GameState, so those indices must be valid for the current lists.
 * Challenge progress is read from a binary file at startup, padded with an empty entry for every
 * map and bot skill, and written back only when SaveChallengeData is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using QUAMEBEX;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DataManager : MonoBehaviour {
    public static DataManager shared;

    public Weapon normalWeapon; // Used if overriden weapon is null
    public Weapon bossWeapon; // Used if overriden weapon is null
    public List<GameObject> powerups;
    public CharacterInfo randomCharacterInfo;
    /// <summary>
    /// ColorForPlayerIndex indexes this array with 0 to 3, so it needs at least four entries.
    /// </summary>
    public Color[] playerColors;

    [HideInInspector]
    public List<MapInfo> allMaps;
    [HideInInspector]
    public List<PlanetInfo> allPlanets;

    #region properties
    public List<CharacterInfo> characters { get; private set; }
    public List<GameMode> gameModes { get; private set; }

    /// <summary>
    /// The selected index points into the published list built in Awake, not into every loaded
    /// asset.
    /// </summary>
    public GameMode CurrentGameMode {
        get {
            return gameModes[GameState.shared.mods.selectedGameMode];
        }
    }

    /// <summary>
    /// Keyed by the type sent with each enable notification; each list holds components enabled and
    /// not yet disabled, in enable order, and a component enabled twice appears twice.
    /// </summary>
    public Dictionary<Type, List<Component>> objectLists { get; private set; }

    [Header ("Challenge Mode")]
    public static string challengeFile = "challenge.ihd";
    public Dictionary<string, ChallengeData> challengeData { get; private set; }
    #endregion

    // Use this for initialization
    void Awake () {
        // If no instance of DataManager exists:
        if (shared == null) {
            // Only this first instance loads data and subscribes; EventManager must have woken
            // before this, since its shared instance is used below.
            shared = this;

            characters = Tools.LoadAssets<CharacterInfo> ("Characters");
            // Unpublished assets are dropped, so every index used elsewhere counts only published
            // entries.
            characters.RemoveAll (delegate (CharacterInfo element) {
                return element.published == false;
            });

            // In the editor the load order is kept; in builds characters are sorted by their order
            // value.
            if (Application.isEditor == false) {
                characters = characters.OrderBy (c => c.order).ToList ();
            }

            gameModes = Tools.LoadAssets<GameMode> ("Game Modes");
            gameModes.RemoveAll (delegate (GameMode element) {
                return element.published == false;
            });

            allMaps = new List<MapInfo> (Tools.GetMaps ());
            allPlanets = new List<PlanetInfo> (Tools.GetPlanets ());

            objectLists = new Dictionary<Type, List<Component>> ();

            // Runs after allMaps is filled, because it adds a default entry for each map.
            LoadChallengeData ();

            SceneManager.sceneLoaded += SceneLoaded;
            EventManager.shared.StartListening (this, Notifications.ObjectEnabledEvent, ObjectEnabledEvent);
            EventManager.shared.StartListening (this, Notifications.ObjectDisabledEvent, ObjectDisabledEvent);
        } else {
            // If instance already exists and its not this:
            if (shared != this) {

                // Then destroy it
                Destroy (gameObject);
            }
        }
    }

    // Start is called before the first frame update
    void Start () {
        InitializeFonts ();
    }

    bool initialSceneChange = true;
    /// <summary>
    /// Full loads after the first reset the component lists; additive loads keep them.
    /// </summary>
    void SceneLoaded (Scene scene, LoadSceneMode mode) {
        if (mode == LoadSceneMode.Additive) return;

        // Ignore first scene change
        if (initialSceneChange == true) {
            initialSceneChange = false;
            return;
        }

        objectLists.Clear ();
    }

    void ObjectEnabledEvent (Hashtable data) {
        // The payload must carry a bool "shouldCount", a Type "type" and the Component; a missing
        // key or a wrong type makes these casts throw.
        if (!(bool) data["shouldCount"]) return;

        Type type = (Type) data["type"];
        Component component = (Component) data["component"];

        if (!objectLists.ContainsKey (type)) {
            objectLists.Add (type, new List<Component> ());
        }

        objectLists[type].Add (component);
    }

    void ObjectDisabledEvent (Hashtable data) {
        if (!(bool) data["shouldCount"]) return;

        Type type = (Type) data["type"];
        Component component = (Component) data["component"];

        if (objectLists.ContainsKey (type)) {
            // List.Remove drops only the first match; an unknown type or component is ignored, and
            // emptied lists stay in the dictionary.
            objectLists[type].Remove (component);
        }
    }

    public List<T> ObjectsOfType<T> () {
        if (objectLists.ContainsKey (typeof (T))) {
            // Each stored component is cast to T into a new list, so changes to the result don't
            // touch the stored lists.
            return objectLists[typeof (T)].Cast<T> ().ToList ();
        } else {
            return new List<T> ();
        }
    }

    #region fonts
    void InitializeFonts () {
        // FindObjectsOfTypeAll also returns fonts held in memory outside any scene; only fonts
        // loaded by the time Start runs get point filtering.
        Font[] allFonts = Resources.FindObjectsOfTypeAll<Font> ();
        foreach (Font font in allFonts) {
            font.material.mainTexture.filterMode = FilterMode.Point;
        }
    }
    #endregion

    #region characters
    public List<CharacterInfo> Characters (bool includeRandom = false) {
        // With includeRandom false, entries flagged as the random character are left out, keeping
        // published order.
        return characters.Where (character => (!character.randomCharacter || includeRandom)).ToList ();
    }

    public static Color ColorForPlayerIndex (PlayerIndex playerIndex) {
        if (((int) playerIndex >= 4) ||
            ((int) playerIndex <= -1)) {
            // Invalid or 4-7
            return Color.white;
        }

        return shared.playerColors[(int) playerIndex];
    }

    public static CharacterInfo CharacterForPlayerIndex (PlayerIndex playerIndex) {
        if (((int) playerIndex >= 4) ||
            ((int) playerIndex <= -1)) {
            // Invalid or 4-7
            return null;
        }

        // Indexes published, non-random characters: player index 2 gets the third such character.
        return shared.Characters ().ToArray () [(int) playerIndex];
    }
    #endregion

    #region maps
    public List<MapInfo> FilteredMaps () {
        // A random planet makes every map eligible; otherwise only the selected planet's maps are,
        // so selectedMapIndex is relative to this list.
        return GameState.shared.mods.randomPlanet ? allMaps : Tools.GetMapsForPlanet (allPlanets[GameState.shared.mods.selectedPlanetIndex]).ToList ();
    }

    public static string SelectedPlanetName (string titleIfRandom = "") {
        return GameState.shared.mods.randomPlanet ? titleIfRandom : DataManager.shared.allPlanets[GameState.shared.mods.selectedPlanetIndex].Title ();
    }

    public static string SelectedMapName (bool showRandomMap = false) {
        string mapName = string.Empty;
        if (showRandomMap || !GameState.shared.mods.randomMap) {
            mapName = shared.FilteredMaps () [GameState.shared.mods.selectedMapIndex].title;
        } else {
            // Random map, but display planet if available
            string planetTitle = SelectedPlanetName ();
            // A planet title gains a trailing space and fills the first placeholder of the
            // localized text; with a random planet SelectedPlanetName returns its empty default,
            // so the placeholder gets nothing.
            planetTitle = string.IsNullOrEmpty (planetTitle) ? string.Empty : planetTitle + " ";
            mapName = string.Format (LocaleManager.Value ("ui", "randomMap"), planetTitle);
        }

        return mapName;
    }

    public static Sprite SpriteForMap (MapInfo mapInfo, bool showRandomMap = false) {
        string GUID = "Random";
        if (showRandomMap || !GameState.shared.mods.randomMap) {
            GUID = mapInfo.GUID;
        }

        // Thumbnails load from Resources as "Map Images/<GUID>_t", e.g. GUID abc gives "Map
        // Images/abc_t", or "Map Images/Random_t" when the random image is shown.
        GUID += "_t";

        Texture2D texture = Resources.Load<Texture2D> ("Map Images/" + GUID);
        // The sprite covers the whole texture, with its pivot at the bottom-left corner.
        return Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), Vector2.zero);
    }

    public static Sprite SpriteForCurrentMap (bool showRandomMap = false) {
        // Same selection rule as FilteredMaps, but reads the planets from Tools afresh.
        PlanetInfo[] planetInfos = Tools.GetPlanets ();
        MapInfo[] mapInfos = shared.allMaps.ToArray ();
        if (!GameState.shared.mods.randomPlanet) {
            mapInfos = Tools.GetMapsForPlanet (planetInfos[GameState.shared.mods.selectedPlanetIndex]);
        }

        return SpriteForMap (mapInfos[GameState.shared.mods.selectedMapIndex], showRandomMap);
    }
    #endregion

    #region challenges
    /// <summary>
    /// Limits what the deserializer may create to the types that make up saved challenge data; any
    /// other type name aborts with a SerializationException, which LoadChallengeData catches.
    /// </summary>
    sealed class ChallengeDataBinder : SerializationBinder {
        public override Type BindToType (string assemblyName, string typeName) {
            // An unresolvable name yields null and is rejected like a disallowed type.
            Type type = Type.GetType (typeName + ", " + assemblyName);
            if (type == null || !IsAllowed (type)) {
                throw new SerializationException ("Unexpected type in challenge data: " + typeName);
            }
            return type;
        }

        /// <summary>
        /// Arrays are judged by their element type, and generic types need every type argument
        /// allowed too. Dictionary&lt;string, ChallengeData&gt; passes: its namespace is
        /// System.Collections.Generic, string is listed, and ChallengeData is in the permitted
        /// assembly.
        /// </summary>
        static bool IsAllowed (Type type) {
            if (type.IsArray) return IsAllowed (type.GetElementType ());
            if (type.IsGenericType) {
                foreach (Type argument in type.GetGenericArguments ()) {
                    if (!IsAllowed (argument)) return false;
                }
            }

            return type.IsPrimitive || type.IsEnum || type == typeof (string) || type == typeof (DateTime) ||
                type.Assembly == typeof (ChallengeData).Assembly || type.Namespace == "System.Collections.Generic";
        }
    }

    public void LoadChallengeData () {
        if (File.Exists (Tools.PersistentDataPath () + Path.DirectorySeparatorChar + challengeFile)) {
            // Deserialize
            BinaryFormatter bf = new BinaryFormatter ();
            // Set before Deserialize, so every type named in the stream passes through the binder.
            bf.Binder = new ChallengeDataBinder ();
            FileStream file = File.Open (Tools.PersistentDataPath () + Path.DirectorySeparatorChar + challengeFile, FileMode.Open);
            // On a caught SerializationException challengeData keeps its prior value, null at
            // startup, and InitializeChallengeData below creates an empty dictionary; other
            // exceptions propagate after the file is closed.
            try {
                challengeData = (Dictionary<string, ChallengeData>) bf.Deserialize (file);
            } catch (SerializationException) {
                // Unreadable data: the challenges start again from none done
            } finally {
                file.Close ();
            }
        }

        // Runs whether or not the file existed or parsed, so every current map and skill has an
        // entry afterwards.
        InitializeChallengeData ();
    }

    public void SaveChallengeData () {
        // Serialize
        BinaryFormatter bf = new BinaryFormatter ();
        // File.Create truncates an existing file, so the whole dictionary is rewritten on each
        // save.
        FileStream file = File.Create (Tools.PersistentDataPath () + Path.DirectorySeparatorChar + challengeFile);
        try {
            bf.Serialize (file, challengeData);
        } finally {
            file.Close ();
        }
    }

    void InitializeChallengeData () {
        if (challengeData == null) {
            challengeData = new Dictionary<string, ChallengeData> ();
        }

        foreach (MapInfo mapInfo in allMaps) {
            for (int i = 1; i <= Constants.MAX_BOT_SKILL; i++) {
                // Keys look like "<GUID>-botSkill-<n>"; with MAX_BOT_SKILL 3 a map gets -1, -2 and
                // -3. Loaded entries are kept, and entries for maps no longer listed stay in
                // place.
                string key = mapInfo.GUID + "-botSkill-" + i;
                if (!challengeData.ContainsKey (key)) {
                    challengeData.Add (key, new ChallengeData ());
                }
            }
        }
    }

    public ChallengeData ChallengeDataForMap (MapInfo mapInfo, int botSkill) {
        // Uses the dictionary indexer, so a skill outside 1..MAX_BOT_SKILL or a map added after
        // InitializeChallengeData throws KeyNotFoundException.
        return challengeData[mapInfo.GUID + "-botSkill-" + botSkill];
    }

    public void SetChallengeDataForMap (ChallengeData newChallengeData, MapInfo mapInfo, int botSkill) {
        challengeData[mapInfo.GUID + "-botSkill-" + botSkill] = newChallengeData;
    }

    public float ChallengePercentageComplete (int botSkill = -1, PlanetInfo planetInfo = null) {
        int total = 0;
        int completed = 0;

        for (int i = 0; i < allMaps.Count; i++) {
            for (int j = 1; j <= Constants.MAX_BOT_SKILL; j++) {
                ChallengeData challengeData = ChallengeDataForMap (allMaps[i], j);

                // A negative skill counts every skill and a null planet counts every planet.
                // Example: 4 maps, MAX_BOT_SKILL 2 and 3 entries complete gives 3 / 8 = 0.375, a
                // fraction rather than a percentage.
                if ((botSkill < 0 || botSkill == j) && (planetInfo == null || planetInfo.GUID == Tools.GetPlanetForMap (allMaps[i]).GUID)) {
                    total++;
                    completed += challengeData.isComplete ? 1 : 0;
                }
            }
        }

        return (float) completed / total;
    }

    /// <summary>
    /// Maps unlock in order within their planet. The first is open, and each later one stays locked
    /// at a skill until the one before it is complete at that same skill. An out-of-range skill or
    /// a null map counts as unlocked.
    /// </summary>
    public bool ChallengeLockedForMap (int botSkill, MapInfo mapInfo) {
        if (botSkill < 1 || botSkill > Constants.MAX_BOT_SKILL || mapInfo == null) {
            return false;
        }

        PlanetInfo planetInfo = Tools.GetPlanetForMap (mapInfo);
        MapInfo[] mapInfos = Tools.GetMapsForPlanet (planetInfo);
        int mapInfoIndex = Array.IndexOf (mapInfos, mapInfo);

        if (mapInfoIndex == 0) {
            return false;
        } else {
            ChallengeData previousMapChallengeData = DataManager.shared.ChallengeDataForMap (mapInfos[mapInfoIndex - 1], botSkill);
            return !previousMapChallengeData.isComplete;
        }
    }

    /// <summary>
    /// Both parameters are ignored; every skill is reported unlocked.
    /// </summary>
    public bool ChallengeSkillLocked (int botSkill = 0, PlanetInfo planetInfo = null) {
        // Just one skill now
        return false;
    }

    public string TitleForBotSkill (int botSkill = 1) {
        if (botSkill >= 1 && botSkill <= Constants.MAX_BOT_SKILL) {
            // Looks up the key "botSkill_<n>" in the "ui" table; skills outside the range give an
            // empty string.
            return LocaleManager.Value ("ui", "botSkill_" + botSkill);
        }

        return string.Empty;
    }
    #endregion
}
