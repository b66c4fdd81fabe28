/*
 * Plays sound events through a single shared manager. Callers queue a QueuedClip via Play,
 * PlayEvent or Replay, and the PlayQueue coroutine handles one entry per frame, while PlayNow
 * plays at once without queueing. PlayQueuedClip picks clips with ClipsFromEvent, builds a hidden
 * AudioSource object for each clip, and starts a Cleanup coroutine that removes the object and
 * lowers the event's play count once it stops. lastRandomIndexes and playCounts are shared state,
 * reset on scene load, on map reset and during initialization. Overall volume and snapshot blends
 * go through the assigned AudioMixer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using DG.Tweening;


public class AudioManager : MonoBehaviour {
  public static AudioManager shared;

  // Global Properties
  public AudioMixer audioMixer;
  [HideInInspector]
  public float loadingProgress = 0.0f;
  [HideInInspector]
  public bool replayInProgress = false;

  // Private
  private Coroutine transitionCoroutine;
  private AudioMixerSnapshot endSnapshot;
  /// <summary>
  /// The front entry is the next one handled, and each entry is removed after handling whether it
  /// played or not.
  /// </summary>
  private List<QueuedClip> clipQueue = new List<QueuedClip>();
  /// <summary>
  /// Maps an event name to the clip index last chosen in Random mode, so the next pick can differ
  /// from it.
  /// </summary>
  private Dictionary<string, int> lastRandomIndexes = new Dictionary<string, int>();
  /// <summary>
  /// Maps an event name to the number of its sources still sounding. It is raised per source in
  /// PlayQueuedClip, lowered in Cleanup and compared against the event's limit.
  /// </summary>
  private Dictionary<string, int> playCounts = new Dictionary<string, int>();
  private WaitForSeconds loadingTimeWait;

  // Published fields
  private float minDistance = 1f;
  private float maxDistance = 12f;
  /// <summary>
  /// Sounds whose point has an x or y magnitude above this play at zero volume.
  /// </summary>
  private float extents = 100f;
  /// <summary>
  /// Left at 0, so sources are fully 2D and position only affects them through panStereo and the
  /// extents check.
  /// </summary>
  private float spatialBlend;
  private AudioRolloffMode rolloffMode = AudioRolloffMode.Linear;
  private float dopplerLevel = 1f;

  /// <summary>
  /// Floor in decibels: LinearToDecibels never returns less than -80.
  /// </summary>
  private float maxdB = 80f;


  private void Awake() {
    if (shared == null)
    {
      shared = this;
      SceneManager.sceneLoaded += SceneLoaded;
      loadingProgress = 0f;
      replayInProgress = false;
      // Created once and reused by every loading step to space the steps 0.05 seconds apart.
      loadingTimeWait = new WaitForSeconds(0.05f);
    }
    else if (shared != this)
    {
      Destroy(gameObject);
    }
  }

  void Start () {
    SetVolume(PreferencesManager.GetFloat(PreferencesManager.effectsVolume));
    EventManager.shared.StartListening(this, Notifications.MapResetEvent, MapResetEvent);
    Initialize();
  }

  public void Initialize() {
    // Skips when loading has already finished or when build index 0 is active, so the pool loads
    // once and never on that scene.
    if (loadingProgress >= 1.0f || SceneManager.GetActiveScene().buildIndex == 0) {
      return;
    }
    StartCoroutine(InitializeAudioPool());
    ClearLists();
  }

  void OnDisable() {
    StopAllCoroutines();
  }


  // EventManager Callback

  public void MapResetEvent(Hashtable data) {
    ClearLists();
  }


  // Helpers

  void SceneLoaded(Scene scene, LoadSceneMode mode) {
    ClearLists();
  }

  void ClearLists() {
    lastRandomIndexes.Clear();
    playCounts.Clear();
  }


  // Coroutines

  IEnumerator InitializeAudioPool() {
    // Walks the Audio Events paths one per step. With 4 paths, progress reads 0.25, 0.5, 0.75 and
    // then 1.0, each step 0.05 seconds apart. An empty list skips the loop, sets progress to 1 and
    // still fires AudioLoadedEvent.
    ResourceList resourceList = Resources.Load<ResourceList>("Resource List");
    string[] audioEventPaths = resourceList.ValuesForKey("Audio Events");

    for (int i = 0; i < audioEventPaths.Length; i += 1) {
      AudioEvent audioEvent = Resources.Load<AudioEvent>("Audio Events/" + audioEventPaths[i]);
      if (audioEvent != null) {
      }
      loadingProgress = ((float)(i + 1) / (float)audioEventPaths.Length);
      yield return loadingTimeWait;
    }

    loadingProgress = 1.0f;
    EventManager.shared.TriggerEvent(Notifications.AudioLoadedEvent);
  }

  /*
   * This function returns the clips from the event, even for complex events.
   */
  public List<AudioClip> ClipsFromEvent(AudioEvent audioEvent) {
    if (audioEvent == null) {
      return null;
    }

    List<AudioClip> pickedClips = new List<AudioClip>();

    switch (audioEvent.playMode)
    {
      case AudioEvent.PlayMode.Random:
        // Rerolls until the pick differs from the one last stored for this event name, so with
        // clips A, B, C and A stored, the result is B or C. The first pick for a name is only
        // recorded. With one clip, index 0 is used every time, and with no clips nothing is added.
        int newRandomIndex = Random.Range(0, audioEvent.audioClips.Count);
        if (audioEvent.audioClips.Count > 1) {
          if (!lastRandomIndexes.ContainsKey(audioEvent.name)) {
            lastRandomIndexes.Add(audioEvent.name, newRandomIndex);
          }
          else {
            while (newRandomIndex == lastRandomIndexes[audioEvent.name]) {
              newRandomIndex = Random.Range(0, audioEvent.audioClips.Count);
            }
            lastRandomIndexes[audioEvent.name] = newRandomIndex;
          }
        }
        if (audioEvent.audioClips.Count > 0) {
          pickedClips.Add(audioEvent.audioClips[newRandomIndex]);
        }
        break;

      case AudioEvent.PlayMode.Simultaneous:
        // Returns the event's own list rather than a copy, so changing the result changes the
        // event. Any other play mode yields an empty list.
        pickedClips = audioEvent.audioClips;
        break;
    }

    return pickedClips;
  }



  public float LinearToDecibels(float linear) {
    if (Mathf.Approximately(linear, 0f))
      return -maxdB;
    // Reduces to 20 × log10(linear): 0.5 gives about -6 dB and 1 gives 0. 0.00001 gives -100,
    // which the clamp raises to -80. Zero is handled above because its log is undefined.
    var y = (Mathf.Log10 (linear) * 20f) / -maxdB;
    var result = y * -maxdB;
    return Mathf.Max(result, -maxdB);
  }

  public void SetVolume(float newValue) {
    // Converts the linear preference value to decibels for the mixer's exposed sfxVolume
    // parameter.
    audioMixer.SetFloat("sfxVolume", LinearToDecibels(newValue));
  }





  // Coroutines

  IEnumerator PlayQueue() {
    while (clipQueue.Count > 0) {
      QueuedClip queuedClip = clipQueue[0];
      // While a replay is in progress only replay entries play. Other entries are still removed,
      // so they are dropped rather than delayed.
      if (!replayInProgress || queuedClip.isReplay) {
        PlayQueuedClip(queuedClip);
        EventManager.shared.TriggerEvent(Notifications.AudioPlayedEvent, new Hashtable() {
          {"queuedClip", queuedClip}
        });
      }
      clipQueue.Remove(queuedClip);
      yield return new WaitForEndOfFrame();
    }
  }


  public QueuedClip PlayQueuedClip(QueuedClip queuedClip = null) {
    if (queuedClip == null) {
      if (clipQueue.Count == 0) {
        return null;
      }
      queuedClip = clipQueue[0];
    }
    AudioEvent audioEvent = queuedClip.audioEvent;

    // When the event has a positive limit and that many of its sources are still sounding, nothing
    // plays, including nested events, and the clip is returned unchanged.
    if (audioEvent.limit > 0 && playCounts.ContainsKey(audioEvent.name) && playCounts[audioEvent.name] >= audioEvent.limit) {
      return queuedClip;
    }

    List<AudioClip> pickedClips = ClipsFromEvent(audioEvent);
    foreach (AudioClip audioClip in pickedClips) {
      GameObject gameObject = new GameObject(audioEvent.name);
      // One hidden object per clip, parented to the manager and named after the event so FadeOut
      // can find it by name.
      gameObject.hideFlags = HideFlags.HideAndDontSave;
      if (shared != null) {
        gameObject.transform.SetParent(shared.transform);
      }

      AudioSource audioSource = gameObject.AddComponent<AudioSource>();
      // With pitchRange 0.9 to 1.1 and a multiplier of 1, the pitch lands anywhere in that band.
      float newPitch = queuedClip.pitchMultiplier * Random.Range(audioEvent.pitchRange.x, audioEvent.pitchRange.y);
      audioSource.spatialBlend = spatialBlend;
      audioSource.minDistance = minDistance;
      audioSource.maxDistance = maxDistance;
      audioSource.rolloffMode = rolloffMode;
      audioSource.dopplerLevel = dopplerLevel;
      audioSource.spatialize = false;
      audioSource.pitch = newPitch;
      audioSource.volume = queuedClip.volumeMultiplier * audioEvent.volume;
      // Silences sounds whose point lies more than 100 units from the origin on x or y.
      if (Mathf.Abs(queuedClip.point.x) > extents || Mathf.Abs(queuedClip.point.y) > extents) {
        audioSource.volume = 0f;
      }
      // Pans by x relative to maxDistance: x of 6 gives 0.5, halfway to the right, and x of -12
      // gives full left.
      audioSource.panStereo = queuedClip.point.x / maxDistance;
      audioSource.outputAudioMixerGroup = audioEvent.audioMixerGroup;
      float audioDelayWithinRange = Random.Range(audioEvent.delayRange.x, audioEvent.delayRange.y);
      // A positive delay needs the clip assigned so PlayDelayed can use it. Otherwise PlayOneShot
      // starts the clip at once.
      if (audioDelayWithinRange > 0) {
        audioSource.clip = audioClip;
        audioSource.PlayDelayed(audioDelayWithinRange);
      }
      else {
        audioSource.PlayOneShot(audioClip);
      }

      if (!playCounts.ContainsKey(audioEvent.name)) {
        playCounts.Add(audioEvent.name, 0);
      }
      playCounts[audioEvent.name] += 1;

      // Cleanup is only scheduled in play mode. Outside it, the object remains and the count is
      // not lowered.
      if(Application.isPlaying) {
        StartCoroutine(Cleanup(audioSource, audioEvent.name));
      }
    }

    // Nested events play immediately at the same point with default multipliers, bypassing the
    // queue and the replay filter. Each nested event goes through its own limit check.
    for (int i=0; i < audioEvent.audioEvents.Count; i++) {
      PlayQueuedClip(QueuedClipFromEvent(audioEvent.audioEvents[i], queuedClip.point));
    }

    return queuedClip;
  }

  IEnumerator PlayOneShotCoroutine(AudioSource audioSource, AudioClip audioClip, float delayTime) {
    yield return new WaitForSeconds(delayTime);
    audioSource.PlayOneShot(audioClip);
  }

  IEnumerator Cleanup(AudioSource audioSource, string name) {
    // Waits until the source stops or its object is destroyed, as FadeOut does. It then lowers the
    // count so the limit frees up.
    while (audioSource != null && audioSource.isPlaying) {
      yield return null;
    }
    if (playCounts.ContainsKey(name)) {
      playCounts[name] -= 1;
    }
    if (audioSource != null) {
      Destroy(audioSource.gameObject);
    }
  }


  // Playing Audio

  void AddQueuedClip(QueuedClip queuedClip) {
    clipQueue.Add(queuedClip);
    // Needed because we may be stopping & restarting
    StopCoroutine("PlayQueue");
    // Restarting plays the front entry right away, because a started coroutine runs up to its
    // first yield before StartCoroutine returns.
    StartCoroutine("PlayQueue");
  }

  // Plays as soon as possible, e.g., at the beginning of the next frame
  public static void PlayNow(AudioEvent audioEvent, Vector3? point = null) {
    AudioManager manager = AudioManager.shared;
    if (manager == null)
    {
      // With no manager yet, a hidden one is created, and its Awake makes it the shared instance.
      GameObject newSoundManagerObj = new GameObject("Audio Manager");
      manager = newSoundManagerObj.AddComponent<AudioManager>();
      newSoundManagerObj.hideFlags = HideFlags.HideAndDontSave;
    }
    QueuedClip qClip = QueuedClipFromEvent(audioEvent, point);
    // Plays directly, skipping both the queue and the replay filter.
    manager.PlayQueuedClip(qClip);
  }

  // instance or "dumb ass static"
  public static void Play(AudioEvent audioEvent, Vector3? point = null, float volumeMultiplier = 1f) {

    // Does nothing when no manager exists, unlike PlayNow.
    if (shared == null || audioEvent == null) {
      return;
    }
    shared.PlayEvent(audioEvent, point, volumeMultiplier);
  }

  public static QueuedClip QueuedClipFromEvent(AudioEvent audioEvent, Vector3? point = null, float volumeMultiplier = 1f) {
    // A null point becomes the origin, which means centered pan and no extents silencing.
    return new QueuedClip() {
      audioEvent = audioEvent,
      point = point == null ? Vector3.zero : point.Value,
      volumeMultiplier = volumeMultiplier,
      pitchMultiplier = 1f,
      isReplay = false
    };
  }


  // This is essentially AM.Play but it's not static
  public void PlayEvent(AudioEvent audioEvent, Vector3? point = null, float volumeMultiplier = 1f) {
    if (audioEvent == null) {
      return;
    }

    QueuedClip queuedClip = QueuedClipFromEvent(audioEvent, point, volumeMultiplier);
    AddQueuedClip(queuedClip);
  }

  public void Replay(AudioEvent audioEvent, Vector3? point = null) {
    if (audioEvent == null) {
      return;
    }

    // Replay entries are the only ones PlayQueue plays while replayInProgress is set.
    AddQueuedClip(new QueuedClip {
      audioEvent = audioEvent,
      point = point == null ? Vector3.zero : point.Value,
      volumeMultiplier = 1f,
      pitchMultiplier = 1f,
      isReplay = true
    });
  }

  public void TransitionSnapshots(AudioMixerSnapshot fromSnapshot, AudioMixerSnapshot toSnapshot, float transitionTime = 0f) {
    AudioMixerSnapshot[] snapshots = { fromSnapshot, toSnapshot };
    // Weights of 0 and 1 end the blend fully on toSnapshot. Unscaled time keeps the transition
    // moving when the time scale is zero.
    float[] weights = { 0f, 1f };
    audioMixer.updateMode = AudioMixerUpdateMode.UnscaledTime;
    audioMixer.TransitionToSnapshots(snapshots, weights, transitionTime);
  }


  // Static
  public static void FadeOut(AudioEvent audioEvent, float fadeTime) {
    // Acts on the first object found with the event's name, which is one sounding instance. It
    // fades that instance's volume to zero and then destroys it, which lets its Cleanup coroutine
    // lower the play count.
    GameObject gameObject = GameObject.Find(audioEvent.name);
    if (gameObject == null) {
      return;
    }

    AudioSource audioSource = gameObject.GetComponent<AudioSource>();
    if (audioSource == null) {
      return;
    }

    DOTween.To(() => audioSource.volume, x => audioSource.volume = x, 0f, fadeTime).OnComplete(() => {
      if (audioSource != null) {
        Destroy(audioSource.gameObject);
      }
    });
  }
}
