/*
 * Runs a networked lightning effect at random intervals. A coroutine started in Start waits a
 * random delay and, when the match state fits, the server sends an RPC to clients and also flashes
 * locally. Each flash reveals live players, plays thunder and toggles screen brightness,
 * temperature and an overlay sprite over a number of frames, then tweens back to normal. StopFlash
 * resets the shared screen effects and the overlay on replay, countdown, map reset and disable, so
 * a flash is never left half-applied.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using DG.Tweening;
using QUAMEBEX;

public class Lightning : NetworkBehaviour
{
	/// <summary>
	/// Flashes fire only when the match scene's state equals this value, when this is
	/// MatchState.Any, or when no match scene exists.
	/// </summary>
	public MatchState matchState = MatchState.RoundActive;
	public int minDelay = 5;
	public int maxDelay = 15;
	public int minFlashes = 3;
	public int flashes = 10;
	public float showTime = 0.5f;
	public float lowTemp = -0.5f;
	public float tempSpeed = 1.0f;
	public float shakeAmount = 1.0f;
	public int shakeWait = 3;
	public AudioEvent thunderAudio;
	public SpriteRenderer replayOverlaySprite;

	void Start ()
	{
		EventManager.shared.StartListening (this, Notifications.ReplayStartedEvent, StopFlash);
		EventManager.shared.StartListening (this, Notifications.ReplayFinishedEvent, StopFlash);
		EventManager.shared.StartListening (this, Notifications.RoundCountdownStartedEvent, StopFlash);
		EventManager.shared.StartListening (this, Notifications.MapResetEvent, StopFlash);
		StartCoroutine ("PeriodicLightningCoroutine");
	}

	void OnDisable ()
	{
		StopFlash ();
	}

	void StopFlash (Hashtable data = null)
	{
		StopCoroutine ("FlashCoroutine");
		// Stops the closing brightness tween, which FlashCoroutine tags with SetTarget(this).
		DOTween.Kill (this);
		ScreenEffects.shared.brightness = 1.0f;
		ScreenEffects.shared.temperature = 0.0f;
		DOTween.Kill (replayOverlaySprite);
		replayOverlaySprite.color = Color.clear;
	}

	void LateUpdate ()
	{
		if (!ScreenEffects.shared.quantized) {
			// This sway is skipped while quantized so it does not overwrite the flash's
			// temperature of 1.0. With lowTemp -0.5 the temperature swings between -0.5 and 0.5.
			ScreenEffects.shared.temperature = Mathf.Sin (Time.time * tempSpeed) * lowTemp;
		}
	}

	IEnumerator PeriodicLightningCoroutine ()
	{
		while (true) {
			// Integer Random.Range excludes its maximum, so with 5 and 15 the delays are whole
			// seconds from 5 to 14.
			yield return new WaitForSeconds (Random.Range (minDelay, maxDelay));
			if (MatchSceneController.shared == null || matchState == MatchState.Any || MatchSceneController.shared.matchState == matchState) {
				Flash ();
			}
		}
	}

	void Flash ()
	{
		if (NetManager.shared.IsServer ()) {
			RpcFlash ();
			DoFlash ();
		}
	}

	[ClientRpc]
	void RpcFlash ()
	{
		// A host receives its own RPC, so this check stops it from running the flash a second
		// time.
		if (!NetManager.shared.IsServer ()) {
			DoFlash ();
		}
	}

	void DoFlash ()
	{
		// The coroutine is started by name so that StopCoroutine("FlashCoroutine") in StopFlash
		// can stop it.
		StartCoroutine ("FlashCoroutine");
	}

	IEnumerator FlashCoroutine ()
	{
		foreach (PlayerController player in GameState.shared.LivePlayers()) {
			player.Show (showTime);
		}

		AudioManager.Play (thunderAudio);

		ScreenEffects.shared.quantized = true;

		for (int i = 0; i < flashes; i++) {
			// With 10 flashes and shakeWait 3, the camera shakes at i = 0, 3, 6 and 9.
			if (i % shakeWait == 0) {
				Tools.CameraShake (shakeAmount);
			}

			ScreenEffects.shared.temperature = 1.0f;
			ScreenEffects.shared.brightness = Random.Range (0.0f, 5.0f);
			replayOverlaySprite.color = Color.white.SetAlpha (Random.Range (0.25f, 1.0f));

			// Each flash stays lit for two frames and dark for two, so 10 flashes take 40 frames.
			yield return null;
			yield return null;
			ScreenEffects.shared.brightness = 1.0f;
			replayOverlaySprite.color = Color.clear;

			yield return null;
			yield return null;
		}

		ScreenEffects.shared.quantized = false;

		// Brightness jumps to 10 and eases back to 1 while the overlay fades from white over the
		// same 0.75 seconds. The wait matches that length before StopFlash resets everything.
		ScreenEffects.shared.brightness = 10.0f;
		DOTween.To (() => ScreenEffects.shared.brightness, x => ScreenEffects.shared.brightness = x, 1.0f, 0.75f).SetEase (Ease.InSine).SetTarget (this);
		replayOverlaySprite.color = Color.white;
		replayOverlaySprite.DOFade (0.0f, 0.75f).SetEase (Ease.InSine);
		yield return new WaitForSeconds (0.75f);

		StopFlash ();
	}

}
