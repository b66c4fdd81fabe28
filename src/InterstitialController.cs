/*
 * Shows a tip between scenes and fades the music over timeToNextScene, and takes its next scene
 * from GameState when one is set. If a disconnect event arrives, it shows a notice, cancels any
 * scheduled Exit and exits at once to TitleScene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class InterstitialController : SplashScreenController {
	
	public Text tipLabel;
	
	// Awake
	void Awake() {
		// Update the tip
		tipLabel.text = Tools.FormatText(LocaleManager.GetTip());
		
		// Start music fade
		MusicManager.shared.FadeOut(timeToNextScene);
		
		// Override next scene if specified
		if (GameState.shared != null && !string.IsNullOrEmpty(GameState.shared.nextScene)) {
			nextScene = GameState.shared.nextScene;
		}
		
		// Ensure build isn't too old
		if (Tools.BuildExpired()) {
			Debug.Log("Build expired on: " + Version.expiration);
			Tools.Quit();
			// An expired build quits, and the method returns before anything after this check
			// runs.
			return;
		}
	}
	
	public override void Start() {
		base.Start();
		
		// Listen for netcode messages
		if (NetManager.shared.IsServer()) {
			// Only a server listens for client disconnects; every instance listens for its own
			// client disconnecting.
			EventManager.shared.StartListening(this, Notifications.NetServerClientDisconnectedEvent, NetServerClientDisconnected);
		}
		
		EventManager.shared.StartListening(this, Notifications.NetClientDisconnectedEvent, NetClientDisconnected);
	}
	
	// NetServerClientDisconnected
	void NetServerClientDisconnected(Hashtable data) {
		UIManager.Notice(LocaleManager.Value("notifications", "serverClientDisconnectedTitle"), LocaleManager.Value("notifications", "serverClientDisconnectedMessage"), UIIconType.NetworkError);
		
		// Cancels an Exit queued with Invoke, so Exit does not run again after the immediate call
		// below.
		CancelInvoke("Exit");
		
		nextScene = "TitleScene";
		Exit();
	}
	
	// NetClientDisconnected
	void NetClientDisconnected(Hashtable data) {
		UIManager.Notice(LocaleManager.Value("notifications", "clientDisconnectedTitle"), LocaleManager.Value("notifications", "clientDisconnectedMessage"), UIIconType.NetworkError);
		
		CancelInvoke("Exit");
		
		nextScene = "TitleScene";
		Exit();
	}
}
