/*
 * Serializable planet data; Title looks up localeID plus "-title" in the planets table and
 * upper-cases it unless asked not to.
 */
using UnityEngine;

[System.Serializable]
public class PlanetInfo
{
	public string GUID;
	public string localeID;
	public bool published = true;
	public string assetPath;
	public int orderID;
	public AudioClip[] musicClips = new AudioClip[0];
	public int musicVolume = 100;

	public string Title(bool upperCase = true)
	{
		string title = LocaleManager.Value("planets", localeID + "-title");
		return upperCase ? title.ToUpper() : title;
	}
}
