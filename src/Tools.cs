using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using DG.Tweening;
using QUAMEBEX;

public static class Tools
{
    #region Build

    // Compares today's date with Version.expiration (yyyy-MM-dd, the last day the build runs).
    public static bool BuildExpired()
    {
        if (string.IsNullOrEmpty(Version.expiration)) {
            return false;
        }
        System.DateTime lastDay = System.DateTime.ParseExact(Version.expiration, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        return System.DateTime.Now.Date > lastDay;
    }

    // Preferences are kept on quitting, as Unity keeps its player prefs.
    public static void Quit()
    {
        PreferencesManager.Save();
        Application.Quit();
    }

    public static void TrackStat(string eventName, Dictionary<string, object> properties)
    {
        DebugManager.LOG_STATS("{0} {1}", eventName, string.Join(", ", properties.Select(p => p.Key + ": " + p.Value).ToArray()));
    }

    public static string PersistentDataPath()
    {
        return Application.persistentDataPath;
    }

    // The folder the game runs from.
    public static string GamePath()
    {
        return Directory.GetCurrentDirectory();
    }

    // The value after the given switch on the command line (e.g. "-locale FR"), or null.
    public static string GetCommandLineArgument(string name)
    {
        string[] args = System.Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length - 1; i++) {
            if (args[i] == name) {
                return args[i + 1];
            }
        }
        return null;
    }

    // LAN broadcast data is the match name as UTF-16 bytes.
    public static string BytesToString(byte[] bytes)
    {
        return Encoding.Unicode.GetString(bytes);
    }

    // Turns the callout codes of texts into their colour tags.
    public static string FormatText(this string text)
    {
        if (string.IsNullOrEmpty(text)) {
            return text;
        }
        return text.Replace(Constants.CALLOUT_CODE_BEGIN, Constants.CALLOUT_BEGIN).Replace(Constants.CALLOUT_CODE_END, Constants.CALLOUT_END);
    }

    public static List<T> LoadAssets<T>(string folder) where T : Object
    {
        return Resources.LoadAll<T>(folder).ToList();
    }

    #endregion

    #region Planets and maps

    // Resources "Planets": a JSON list of planets (PlanetInformation.FromDictionary), each with its "maps"
    // (MapInformation.FromDictionary). Planets are ordered by orderID, maps as listed.
    static PlanetInfo[] planets;
    static Dictionary<string, MapInfo[]> planetMaps;

    public static PlanetInfo[] GetPlanets(bool publishedOnly = false)
    {
        LoadPlanets();
        return planets.Where(planet => planet.published || !publishedOnly).ToArray();
    }

    public static MapInfo[] GetMaps(bool publishedOnly = false)
    {
        return GetPlanets(publishedOnly).SelectMany(planet => GetMapsForPlanet(planet)).ToArray();
    }

    public static MapInfo[] GetMapsForPlanet(PlanetInfo planetInfo)
    {
        LoadPlanets();
        MapInfo[] maps;
        if (planetInfo == null || !planetMaps.TryGetValue(planetInfo.GUID, out maps)) {
            return new MapInfo[0];
        }
        return (MapInfo[])maps.Clone();
    }

    public static PlanetInfo GetPlanetForMap(MapInfo mapInfo)
    {
        LoadPlanets();
        return planets.FirstOrDefault(planet => planetMaps[planet.GUID].Any(map => map.GUID == mapInfo.GUID));
    }

    // Indexes as chosen in match setup (GetPlanets(true)).
    public static MapInfo GetMapFromIndexes(int planetIndex, int mapIndex)
    {
        return GetMapsForPlanet(GetPlanets(true)[planetIndex])[mapIndex];
    }

    public static bool HasPlayedMap(MapInfo mapInfo)
    {
        AchievementStat mapsPlayed;
        return mapInfo != null && AchievementsManager.shared != null &&
            AchievementsManager.shared.stats.TryGetValue(AchievementConditionType.MapsPlayed, out mapsPlayed) &&
            mapsPlayed.collectionValue.Contains(mapInfo.GUID);
    }

    static void LoadPlanets()
    {
        if (planets != null) {
            return;
        }
        List<PlanetInfo> loaded = new List<PlanetInfo>();
        planetMaps = new Dictionary<string, MapInfo[]>();
        foreach (object entry in (List<object>)MiniJSON.Json.Deserialize(Resources.Load<TextAsset>("Planets").text)) {
            Dictionary<string, object> planetDictionary = (Dictionary<string, object>)entry;
            PlanetInfo planetInfo = PlanetInformation.FromDictionary(planetDictionary);
            loaded.Add(planetInfo);
            planetMaps[planetInfo.GUID] = ((List<object>)planetDictionary["maps"])
                .Select(map => MapInformation.FromDictionary((Dictionary<string, object>)map)).ToArray();
        }
        planets = loaded.OrderBy(planet => planet.orderID).ToArray();
    }

    #endregion

    #region Notifications

    // Registers a component with DataManager's lists of live objects (under its own type or the given one).
    public static void EnabledEvent(Component component, bool shouldCount = true)
    {
        ObjectEvent(Notifications.ObjectEnabledEvent, component.GetType(), component, shouldCount);
    }

    public static void EnabledEvent(System.Type type, Component component)
    {
        ObjectEvent(Notifications.ObjectEnabledEvent, type, component, true);
    }

    public static void DisabledEvent(Component component, bool shouldCount = true)
    {
        ObjectEvent(Notifications.ObjectDisabledEvent, component.GetType(), component, shouldCount);
    }

    public static void DisabledEvent(System.Type type, Component component)
    {
        ObjectEvent(Notifications.ObjectDisabledEvent, type, component, true);
    }

    static void ObjectEvent(Notifications notification, System.Type type, Component component, bool shouldCount)
    {
        if (EventManager.shared == null) {
            return;
        }
        EventManager.shared.TriggerEvent(notification, new Hashtable {
            { "component", component },
            { "type", type },
            { "shouldCount", shouldCount }
        });
    }

    // Something bots can hear (a shot, a step, an ability...).
    public static void CauseDisturbance(Vector3 position, QUAMEBEXDisturbanceType type, PlayerController source)
    {
        if (EventManager.shared == null) {
            return;
        }
        EventManager.shared.TriggerEvent(Notifications.DisturbanceEvent, new Hashtable {
            { "location", position },
            { "type", type },
            { "playerController", source }
        });
    }

    #endregion

    #region Physics queries

    // What blocks the tile at a point: its solid colliders (not triggers), on the named layers or on all.
    public static Collider2D[] CollidersAtPosition(Vector3 position, string[] layers = null)
    {
        return CollidersAtPosition(position, layers == null ? -1 : LayerMask.GetMask(layers), false, -1);
    }

    public static Collider2D[] CollidersAtPosition(Vector3 position, int layer)
    {
        return CollidersAtPosition(position, layer < 0 ? 0 : 1 << layer, false, -1);
    }

    // ignoredLayer -1 ignores none.
    public static Collider2D[] CollidersAtPosition(Vector2 position, int layerMask, bool includeTriggers, int ignoredLayer)
    {
        return Physics2D.OverlapPointAll(position, layerMask)
            .Where(hit => (includeTriggers || !hit.isTrigger) && hit.gameObject.layer != ignoredLayer).ToArray();
    }

    public static Collider2D[] TriggersAtPosition(Vector3 position, int layerMask, int ignoredLayer)
    {
        return CollidersAtPosition(position, layerMask, true, ignoredLayer).Where(hit => hit.isTrigger).ToArray();
    }

    // Components of the given types standing on the tile at position.
    public static List<Component> ObjectsOfTypeAtPosition(System.Type[] types, Vector3 position)
    {
        List<Component> found = new List<Component>();
        foreach (System.Type type in types) {
            foreach (Object candidate in Object.FindObjectsOfType(type)) {
                Component component = (Component)candidate;
                if (Vector3.Distance(component.transform.position, position) < 0.5f) {
                    found.Add(component);
                }
            }
        }
        return found;
    }

    // A tile next to position (up, right, down, left) to play a step on: picked at random and reported
    // through chosenIndex, or the one at chosenIndexOverride so that every peer picks the same.
    public static Tile SurroundingEffectTile(Vector3 position, ref int chosenIndex, int chosenIndexOverride = -1)
    {
        Vector3[] directions = { Vector3.up, Vector3.right, Vector3.down, Vector3.left };
        List<Tile> tiles = new List<Tile>();
        foreach (Vector3 direction in directions) {
            foreach (Collider2D trigger in TriggersAtPosition(position.Round() + direction, -1, -1)) {
                Tile tile = trigger.GetComponent<Tile>();
                if (tile != null && !tiles.Contains(tile)) {
                    tiles.Add(tile);
                }
            }
        }
        chosenIndex = chosenIndexOverride >= 0 ? chosenIndexOverride : (tiles.Count > 0 ? Random.Range(0, tiles.Count) : -1);
        return chosenIndex >= 0 && chosenIndex < tiles.Count ? tiles[chosenIndex] : null;
    }

    public static void IgnoreColliderWithColliders(Collider2D collider, Collider2D[] colliders, bool ignore = true)
    {
        foreach (Collider2D other in colliders) {
            if (other != null && other != collider) {
                Physics2D.IgnoreCollision(collider, other, ignore);
            }
        }
    }

    public static Projectile[] ProjectilesForPlayer(PlayerController owner)
    {
        return DataManager.shared.ObjectsOfType<Projectile>().Where(projectile => projectile.owner == owner).ToArray();
    }

    #endregion

    #region Effects on players

    // Hits every living player within radius (but the source) with damage and stunTime, revealing them or not,
    // and pushes them away from center (towards it with inverseForce).
    public static void StunPlayers(Vector3 center, float radius, float force, PlayerController source, float stunTime, bool reveal = true, int damage = 0, bool inverseForce = false)
    {
        PlayerIndex attacker = source != null ? source.playerIndex : PlayerIndex.None;
        foreach (PlayerController playerController in PlayersInRadius(center, radius)) {
            if (playerController == source) {
                continue;
            }
            Vector2 direction = (playerController.transform.position - center).normalized;
            playerController.Hit(attacker, -damage, stunTime, reveal);
            playerController.AddForce((inverseForce ? -direction : direction) * force);
        }
    }

    // Moves every living player within radius to the nearest open tile, stunned for time.
    public static void PushPlayersAway(Vector3 position, float time, float radius)
    {
        foreach (PlayerController playerController in PlayersInRadius(position, radius)) {
            Vector3 openLocation = CommonSceneController.shared.mapInformation.ClosestOpenLocation(playerController.transform.position.Round());
            playerController.StunToPosition(openLocation, time);
        }
    }

    static List<PlayerController> PlayersInRadius(Vector3 center, float radius)
    {
        List<PlayerController> players = new List<PlayerController>();
        foreach (Collider2D hit in Physics2D.OverlapCircleAll(center, radius)) {
            if (!hit.CompareTag(Constants.Tag_Player)) {
                continue;
            }
            PlayerController playerController = hit.GetComponentInParent<PlayerController>();
            if (playerController != null && !playerController.mortality.dead && !players.Contains(playerController)) {
                players.Add(playerController);
            }
        }
        return players;
    }

    public static void CameraShake(float amount)
    {
        if (Camera.main == null || !PreferencesManager.GetBool(PreferencesManager.screenShake)) {
            return;
        }
        DOTween.Kill("cameraShake", true);
        Camera.main.transform.DOShakePosition(0.5f, 0.25f * amount, 10, 90f, false, true).SetId("cameraShake");
    }

    // Parks an object far away from the playfield (above from).
    public static void MoveOffscreen(GameObject gameObject, Vector3 from = default(Vector3))
    {
        gameObject.transform.position = from + Vector3.up * 1000f;
    }

    // Drops the renderer's own material copy and puts the shared one back.
    public static void ReturnToMaterial(SpriteRenderer spriteRenderer, Material material)
    {
        Material current = spriteRenderer.sharedMaterial;
        spriteRenderer.sharedMaterial = material;
        if (current != null && current != material) {
            Object.Destroy(current);
        }
    }

    #endregion
}
