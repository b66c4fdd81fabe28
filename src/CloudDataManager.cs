/*
 * Keeps a text value for each CloudDataType, seeded with local defaults in Awake and replaced by
 * text downloaded per type. FetchCloudDataForTypeCoroutine downloads a type until one download
 * succeeds, then broadcasts CloudDataReceivedEvent with the stored value. A failed download ends
 * without the event and leaves the default in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CloudDataManager : MonoBehaviour {
  public static CloudDataManager shared;
  public Dictionary<CloudDataType, string> data {get; protected set;}

  private Dictionary<CloudDataType, bool> fetched;

  private string messageBaseURL = "https://cloud-data.example/messages/";

  private void Awake() {
    if (shared == null) {
      shared = this;
    } else if (shared != this) {
      Destroy(gameObject);
      // Returning here keeps a duplicate from resetting the dictionaries or starting downloads.
      return;
    }

    data = new Dictionary<CloudDataType, string>();
    fetched = new Dictionary<CloudDataType, bool>();

    Initialize();
  }

  private void Initialize() {
    data[CloudDataType.BroadcastMessage] = string.Empty;
    fetched[CloudDataType.BroadcastMessage] = false;
    FetchCloudDataForType(CloudDataType.BroadcastMessage);

    data[CloudDataType.Version] = Version.Number().ToString();
    fetched[CloudDataType.Version] = false;
    FetchCloudDataForType(CloudDataType.Version);

    // Release notes come only from the bundled text asset and are not fetched.
    TextAsset releaseNotes = (TextAsset)Resources.Load("ReleaseNotes");
    data[CloudDataType.ReleaseNotes] = releaseNotes.text;
    fetched[CloudDataType.ReleaseNotes] = false;

    data[CloudDataType.MatchmakingNote] = string.Empty;
    fetched[CloudDataType.MatchmakingNote] = false;
    FetchCloudDataForType(CloudDataType.MatchmakingNote);
  }

  public string GetCloudDataForType(CloudDataType cloudDataType) {
    if (data == null || !data.ContainsKey(cloudDataType)) {
      return string.Empty;
    }

    return data[cloudDataType];
  }

  public static void SetCloudDataForType(string newData, CloudDataType cloudDataType) {

  }

  public void FetchCloudDataForType(CloudDataType cloudDataType) {
    StartCoroutine(FetchCloudDataForTypeCoroutine(cloudDataType));
  }

  private string CacheBuster() {
    // Appends the current Unix time in seconds as a query value, so each request URL differs.
    return "?t=" + (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
  }

  IEnumerator FetchCloudDataForTypeCoroutine(CloudDataType cloudDataType) {
    // Once a type has been fetched, later calls skip the download and rebroadcast the stored
    // value.
    if (!fetched[cloudDataType]) {
      WWW messageWWW = new WWW(messageBaseURL + cloudDataType.ToString() + ".txt" + CacheBuster());
      yield return messageWWW;

      if(!string.IsNullOrEmpty(messageWWW.error)) {
        yield break;
      }

      // Turns literal backslash-n sequences in the downloaded text into real line breaks.
      string message = messageWWW.text.Replace("\\n", "\n");
      data[cloudDataType] = message;
      fetched[cloudDataType] = true;
    }

    EventManager.shared.TriggerEvent(Notifications.CloudDataReceivedEvent, new Hashtable() {
      { "type", cloudDataType },
      { "value", data[cloudDataType] }
    });
  }
}
