/*
 * Drives a looping weather effect. The server picks a calm wait, a wind angle and a storm length,
 * and sends them to every client by RPC. Each client then waits out the calm, turns the object,
 * plays audio and ramps every child particle system from zero to its authored rate. StopBlizzard
 * then waits the storm length and ramps back to zero. Unless it was stopped for good, it asks for
 * a new cycle, and round events start and end that loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.Networking;

#pragma warning disable 0618 // Obsolete warnings

[System.Serializable]
public class BlizzardParticleSystem {
  public ParticleSystem.EmissionModule emissionModule;

  [HideInInspector]
  public float maxEmissionRate;
}

public class Blizzard : NetworkBehaviour {

  List<BlizzardParticleSystem> particleSystems;

  public AudioEvent blizzardAudio;

  public Vector2 calmTimeRange = Vector3.one;
  public Vector2 blizzardTimeRange = Vector3.one;

  float randomRotation;
  float randomCalmTime;
  float randomBlizzardTime;

  public float rampTime = 3;
  public float rampInterval = 0.25f;

  public bool useRandomRotation = true;
  public bool startStopped = true;
  public bool startWithoutMatch = true;

  WaitForSeconds rampIntervalWait;

  void Awake () {
    particleSystems = new List<BlizzardParticleSystem>();
    var systems = gameObject.GetComponentsInChildren<ParticleSystem>();
    foreach (ParticleSystem system in systems) {
      var bps = new BlizzardParticleSystem();
      bps.emissionModule = system.emission;
      // The authored rate is read before any zeroing, so ramps scale back up to it; only the
      // curve's constant value is kept.
      bps.maxEmissionRate = system.emission.rateOverTime.constant;
      particleSystems.Add(bps);
      if (startStopped) {
        SetRate(bps.emissionModule, 0);
      }
    }

    rampIntervalWait = new WaitForSeconds(rampInterval);

    // Both round end and leaving the match stop the cycle for good and fade the audio.
    EventManager.shared.StartListening(this, Notifications.RoundStartedEvent, StartBlizzard);
    EventManager.shared.StartListening(this, Notifications.RoundOverEvent, RoundOverEvent);
    EventManager.shared.StartListening(this, Notifications.ExitingMatchEvent, RoundOverEvent);
	}

  void Start() {
    // Start blizzard if no MatchSceneController exists (test?)
    Invoke("Test", 3);
  }

  void SceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode) {}

  /// <summary>
  /// Runs three seconds after Start, and even then draws values only on the server, since
  /// StartBlizzard does nothing else on clients.
  /// </summary>
  void Test() {
    if (MatchSceneController.shared == null && startWithoutMatch) {
      StartBlizzard();
    }
  }

  void SetRate(ParticleSystem.EmissionModule emissionModule, float newRate) {
    // The emission module wraps its particle system, so assigning through this copy still changes
    // the live rate.
    emissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(newRate);
  }

  public void StartBlizzard(Hashtable data = null) {
    // Cancels any running wait or ramp on this machine before a new cycle begins.
    StopAllCoroutines();

    // Random Blizzards only on the server
    if (NetManager.shared.IsServer()) {
      randomCalmTime = Random.Range(calmTimeRange.x, calmTimeRange.y);
      randomRotation = useRandomRotation ? Random.Range(0f, 360f) : transform.eulerAngles.z;
      randomBlizzardTime = Random.Range(blizzardTimeRange.x, blizzardTimeRange.y);

      RpcStartBlizzard(randomCalmTime, randomRotation, randomBlizzardTime);
    }
  }

  [ClientRpc]
  void RpcStartBlizzard(float newRandomCalmTime, float newRandomRotation, float newRandomBlizzardTime) {
    randomCalmTime = newRandomCalmTime;
    randomRotation = newRandomRotation;
    randomBlizzardTime = newRandomBlizzardTime;
    StartCoroutine("StartBlizzardCoroutine");
  }

  IEnumerator StartBlizzardCoroutine() {
    yield return new WaitForSeconds(randomCalmTime);

    transform.eulerAngles = new Vector3(0, 0, randomRotation);

    AudioManager.Play(blizzardAudio);

    int rampSteps = (int)(rampTime / rampInterval);
    float rampPercentage = 0;
    // With rampTime 3 and rampInterval 0.25, rampSteps is 12, so the rate steps through 0, 1/12 …
    // 1 over 13 waits, about 3.25 seconds.
    for (int i = 0; i <= rampSteps; i++) {
      rampPercentage = (i / (float)rampSteps);
      for (int e = 0; e < particleSystems.Count; e++) {
        SetRate(particleSystems[e].emissionModule, rampPercentage * particleSystems[e].maxEmissionRate);
      }
      yield return rampIntervalWait;
    }

    // Hands off to the stop chain without ending the loop, so the storm later restarts.
    StopBlizzard(false);

    yield break;
  }

  void RoundOverEvent(Hashtable data) {
    StopBlizzard(true);
    AudioManager.FadeOut(blizzardAudio, 5);
  }

  public void StopBlizzard(bool forGood) {
    StopAllCoroutines();
    // forGood is passed to the coroutine; the storm still lasts randomBlizzardTime before ramping
    // down.
    StartCoroutine("StopBlizzardCoroutine", forGood);
  }

  public void StopBlizzardInstantly(float audioFadeTime = 3) {
    StopAllCoroutines(); // This can encounter null errors for some reason, so checking is added here
    if (particleSystems != null) {
      for (int i = 0; i < particleSystems.Count; i++) {
        if (particleSystems[i] != null) {
          SetRate(particleSystems[i].emissionModule, 0);
        }
      }
    }
    AudioManager.FadeOut(blizzardAudio, audioFadeTime);
  }

  IEnumerator StopBlizzardCoroutine(bool forGood = false) {
    yield return new WaitForSeconds(randomBlizzardTime);

    int rampSteps = (int)(rampTime / rampInterval);
    float rampPercentage = 0;
    for (int i = 0; i <= rampSteps; i++) {
      // Mirrors the ramp up, stepping from full rate down to zero.
      rampPercentage = 1 - (i / (float)rampSteps);
      for (int e = 0; e < particleSystems.Count; e++) {
        SetRate(particleSystems[e].emissionModule, rampPercentage * particleSystems[e].maxEmissionRate);
      }
      yield return rampIntervalWait;
    }

    if (! forGood) {
      // On clients this only stops coroutines; the next cycle starts when the server's RPC arrives
      // with new values.
      StartBlizzard();
    }
    yield break;
  }
}
