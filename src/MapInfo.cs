/*
 * Converts a map description to and from a string-keyed dictionary; the colour LUT travels as its
 * texture name and is loaded again from Resources/LUTs.
 */
using System.Collections.Generic;
using UnityEngine;

// Describes a map: its scene, size in tiles and colour grade. MapInformation holds it on the map's "Map Container".
[System.Serializable]
public class MapInfo
{
	public string GUID;
	public string title;
	public string author;
	public string scene;
	public int width;
	public int height;
	public Texture2D colorLUT;
	public float colorBlend = 1f;

	public Dictionary<string, object> ToDictionary()
	{
		Dictionary<string, object> mapDictionary = new Dictionary<string, object>();
		mapDictionary.Add("GUID", GUID);
		mapDictionary.Add("title", title);
		mapDictionary.Add("author", author);
		mapDictionary.Add("scene", scene);
		mapDictionary.Add("width", width);
		mapDictionary.Add("height", height);
		// A missing LUT is stored as an empty string, which FromDictionary turns back into null.
		mapDictionary.Add("colorLUT", colorLUT != null ? colorLUT.name : string.Empty);
		mapDictionary.Add("colorBlend", colorBlend);
		return mapDictionary;
	}

	public static MapInfo FromDictionary(Dictionary<string, object> dictionary)
	{
		string colorLUTName = (string)dictionary["colorLUT"];
		MapInfo mapInfo = new MapInfo
		{
			GUID = (string)dictionary["GUID"],
			title = (string)dictionary["title"],
			author = (string)dictionary["author"],
			scene = (string)dictionary["scene"],
			width = (int)((long)dictionary["width"]),
			height = (int)((long)dictionary["height"]),
			colorLUT = string.IsNullOrEmpty(colorLUTName) ? null : Resources.Load<Texture2D>("LUTs/" + colorLUTName),
			colorBlend = (float)System.Convert.ToDouble(dictionary["colorBlend"])
		};
		return mapInfo;
	}
}
