/*
 * Converts the `PlanetInfo` held by this component to and from a string-keyed dictionary. Music
 * clips are written as clip names and loaded back by name from `Resources/Music`.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using QUAMEBEX;

/*
 * PlanetInformation is a component placed on Planet's prefab GameObject. It stores information about the format of the PlanetInfo
 * used to describe a planet.
 */

public class PlanetInformation : MonoBehaviour 
{
	public PlanetInfo planetInfo = new PlanetInfo();

    public Dictionary<string, object> ToDictionary()
    {
        return ToDictionary(planetInfo);
    }

    public static Dictionary<string, object> ToDictionary(PlanetInfo planetInfo)
    {
        Dictionary<string, object> planetDictionary = new Dictionary<string, object>();
        planetDictionary.Add("localeID", planetInfo.localeID);
		planetDictionary.Add("published", planetInfo.published);
        // Stores clip names only, so reading back depends on each clip existing under `Music/`
        // with that name.
        planetDictionary.Add("musicClips", planetInfo.musicClips.Select(audioClip => {return audioClip.name;}).ToArray());
        planetDictionary.Add("musicVolume", planetInfo.musicVolume);
		planetDictionary.Add("GUID", planetInfo.GUID);
		planetDictionary.Add("assetPath", planetInfo.assetPath);
        planetDictionary.Add("orderID", planetInfo.orderID);
        return planetDictionary;
    }

    public static PlanetInfo FromDictionary(Dictionary<string, object> dictionary)
    {
        // The casts require lists as `List<object>` and whole numbers boxed as `long`. A boxed
        // `int` would throw `InvalidCastException` on unboxing.
        PlanetInfo planetInfo = new PlanetInfo
        {
            localeID = (string)dictionary["localeID"],
			published = (bool)dictionary["published"],
			musicClips = ((List<object>)dictionary["musicClips"]).Select(musicClipName => {return (AudioClip)Resources.Load("Music/" + (string)musicClipName);}).ToArray(),
            musicVolume = (int)((long)dictionary["musicVolume"]),
			GUID = (string)dictionary["GUID"],
			assetPath = (string)dictionary["assetPath"],
			orderID = (int)((long)dictionary["orderID"])
        };
        return planetInfo;
    }
}
