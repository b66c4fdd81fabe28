using UnityEngine;
using System;
using System.Runtime.Serialization;

// Contains data about a specific Challenge
[System.Serializable()]
public class ChallengeData 
{
	public bool isComplete;
	public int attempts;
	/// <summary>
	/// OptionalField lets data saved before these fields existed still deserialize. Fields missing
	/// from that data keep whatever they held before the fields were read.
	/// </summary>
	[OptionalField(VersionAdded = 2)] public bool perfect = false;
	[OptionalField(VersionAdded = 3)] public bool allKills = false;
	
	// These are the actual, non-cumulative information we use for displaying high scores.
	[OptionalField(VersionAdded = 4)] public int attemptsToSucceed = 0;
	public float timeTaken = -1f;
	public int shotsFired = -1;

	public ChallengeData()
	{
		perfect = false;
	}

	/// <summary>
	/// This runs before the stored fields are read, so perfect is false whenever older data lacks
	/// it.
	/// </summary>
	[OnDeserializing()]
	void OnDeserializing(StreamingContext context)
	{
		perfect = false;
	}
	
	// Calculates a display string from a time coming in from the MatchSceneController
	public string TimeTaken()
	{
		if (timeTaken < 0) return "--:--:--";

		// For example, 3725.5 s gives Hours 1 and returns "01:02:05:50". The last part is
		// hundredths (Milliseconds / 10).
		var t = TimeSpan.FromSeconds(timeTaken);
		
		// >= 1 Hour
		if (t.Hours > 0) return string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", t.Hours, t.Minutes, t.Seconds, t.Milliseconds / 10);
		
		// < 1 Hour
		return string.Format("{0:D2}:{1:D2}:{2:D2}", t.Minutes, t.Seconds, t.Milliseconds / 10);
	}

	public string ShotsFired()
	{
		if (shotsFired < 0) return "---";
		return shotsFired.ToString();
	}

	public string AttemptsString()
	{
		// The doubled braces produce literal braces. For attemptsToSucceed 2 and attempts 5 this
		// gives "<<{2}>> / 5" before FormatText is applied.
		return string.Format("<<{{{0}}}>> / {1}", attemptsToSucceed, attempts).FormatText(); 
	}
}
