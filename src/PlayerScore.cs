/*
 * Keeps one player's scoreboard panel in step with match events: score, nickname, detail line,
 * death and winning marks, powerup icons and a popup message panel. Awake subscribes handlers to
 * the shared EventManager, and most handlers act only when the event's player matches this panel.
 * The owner controller and player record are set only by PlayerSpawnedEvent, so until a spawn
 * arrives the panel is invisible and UpdateUI returns early. On an online server, UpdateRTT sends
 * the player's round-trip time every five seconds, and NetRttReceivedEvent shows received values
 * on the connection indicator.
 */
using System.Collections;
using DG.Tweening;
using Rewired;
using QUAMEBEX;
using UnityEngine;
using UnityEngine.UI;

public class PlayerScore : MonoBehaviour
{
	public PlayerIndex playerIndex;
	public Text scoreLabel;
	public Text detailLabel;
	public Text nicknameLabel;
	public Image deathIndicator;
	public CanvasGroup dimContainer;
	public Image mug;
	public Image flasher;
	public Rumble rumble;
	public Image winningIndicator;
	public ConnectionStrengthIndicator connectionIndicator;
	public Animator subtleIndicator;
	public int flashCount = 3;
	public float flashTime = 0.02f;
	
	[HeaderAttribute("Powerups")]
	[Space]
	public GameObject powerShotIndicator;
	public GameObject reloadSpeedIndicator;
	public GameObject revealerIndicator;
	public GameObject runSpeedIndicator;
	public GameObject shieldIndicator;
	public GameObject shotSpeedIndicator;
	public GameObject splitShotIndicator;
	public GameObject abilityRechargeIndicator;
	public GameObject diagonalShotIndicator;
	public GameObject silentStepsIndicator;

	[HeaderAttribute("Messages")]
	[Space]
	public GameObject messagePanel;
	public Text messageLabel;
	public AudioEvent messageAudio;

	private PlayerController owner;
	private SIGPlayer player;
	/// <summary>
	/// punchScale pulses the message panel only on Y; hideScale collapses it to zero height.
	/// </summary>
	private Vector3 punchScale = new Vector3(0f, 1f, 0f);
	private Vector3 hideScale = new Vector3(1f, 0f, 0f);
	/// <summary>
	/// Score seen at this player's last PlayerScoredEvent; CheckForHigherScore compares floored
	/// values against it, so 4.9 to 5.0 flashes but 5.0 to 5.7 does not.
	/// </summary>
	private float lastScore;
	/// <summary>
	/// One message object is refilled and resent on each RTT tick instead of being allocated per
	/// send.
	/// </summary>
	private PlayerIndexMessage rttMessage = new PlayerIndexMessage();

	/// <summary>
	/// Built once in Awake from flashTime, so changing flashTime later has no effect on the flash
	/// timing.
	/// </summary>
	private WaitForSeconds flashTimeWait;

	private CanvasGroup mainGroup;
	private CanvasGroup messageGroup;

	private void Awake()
	{
		// Unity defers Destroy, so the rest of Awake still runs and the subscriptions below are
		// still made.
		if (GameState.shared.PlayerForIndex( playerIndex ) == null)
		{
			Destroy(gameObject);
		}
		
		flashTimeWait = new WaitForSeconds(flashTime);
		mainGroup = GetComponent<CanvasGroup>();
		messageGroup = messagePanel.GetComponent<CanvasGroup>();

		EventManager.shared.StartListening(this, Notifications.PlayerScoredEvent, PlayerScoredEvent, false );
		EventManager.shared.StartListening(this, Notifications.PlayerSuicideEvent, PlayerSuicideEvent, false );
		EventManager.shared.StartListening(this, Notifications.PlayerSpawnedEvent, PlayerSpawnedEvent, false );
		EventManager.shared.StartListening(this, Notifications.PlayerKilledEvent, PlayerKilledEvent, false );
		EventManager.shared.StartListening(this, Notifications.PlayerRemovedEvent, PlayerRemovedEvent, false );
		EventManager.shared.StartListening(this, Notifications.PlayerActivatedAbilityEvent, PlayerActivatedAbilityEvent, false );

		EventManager.shared.StartListening(this, Notifications.MatchResetEvent, UpdateUI, false );
		EventManager.shared.StartListening(this, Notifications.MapResetEvent, UpdateUI, false );
		EventManager.shared.StartListening(this, Notifications.RoundCountdownStartedEvent, HideMessage, false );
		EventManager.shared.StartListening(this, Notifications.RoundOverEvent, UpdateUI, false );
		EventManager.shared.StartListening(this, Notifications.MatchOverEvent, UpdateUI, false );
		
		EventManager.shared.StartListening(this, Notifications.NetTextMessageEvent, NetTextMessageEvent, false );

		// for demos
		EventManager.shared.StartListening(this, Notifications.ReplayStartedEvent, ReplayStartedEvent, false );
		EventManager.shared.StartListening(this, Notifications.ReplayFinishedEvent, ReplayFinishedEvent, false );
		
		// rtt
		EventManager.shared.StartListening(this, Notifications.NetRttReceivedEvent, NetRttReceivedEvent, false );
		// First RTT update after 1 second, then every 5 seconds; InvokeRepeating finds UpdateRTT
		// by its string name.
		if (NetManager.shared.IsServer() && NetManager.shared.IsOnline()){
		    InvokeRepeating("UpdateRTT", 1f, 5f);
		}
	}

	// reset tweenable elements
	private void OnEnable()
	{
		deathIndicator.enabled = false;
		flasher.enabled = false;
		messagePanel.SetActive(false);
		winningIndicator.enabled = false;
	}

	private void Update()
	{
		// The panel stays fully transparent until a spawn event assigns owner.
		mainGroup.alpha = owner != null ? 1f : 0f;
		
		UpdatePowerups();
	}
	
	// Connection Monitor
	private void UpdateRTT()
	{
		// player is only assigned on spawn, so ticks before the first spawn do nothing.
		if (player == null)
		{
			return;
		}
		
		player.UpdateRTT();
		 
		if(NetManager.shared.client != null)
		{
			// The index and connection GUID go with the value so receivers can tell which player
			// the RTT belongs to.
			rttMessage.playerIndex = (int)playerIndex;
			rttMessage.intValue = player.rtt;
			rttMessage.stringValue = player.connectionGUID;
			
			NetManager.shared.client.Send((short)NetMessages.rtt, rttMessage);
		} 
	}
	
	// RTT data received for a player
	private void NetRttReceivedEvent( Hashtable data )
	{
		if ((PlayerIndex)data["playerIndex"] == playerIndex)
		{
			// data["rtt"] must hold a boxed int or this unboxing cast throws.
			player.rtt = (int)data["rtt"];
			connectionIndicator.SetRtt(player.rtt);
		}
	}

	private void PlayerRemovedEvent( Hashtable data )
	{
		if ((PlayerIndex)data["playerIndex"] == playerIndex)
		{
			Destroy(gameObject);
		}
	}

	private void PlayerActivatedAbilityEvent( Hashtable data )
	{
		if ((PlayerIndex)data["playerIndex"] == playerIndex)
		{
			// Only abilities flagged for the scoreboard fire the animator's "play" trigger.
			if(((BaseAbility)data["ability"]).showScoreboardIndicator)
			{
				subtleIndicator.SetTrigger("play");
			}
		}
	}
	
	private void UpdatePowerups()
	{
		// Each icon shows while the owner's value differs from the Powerups default; with no owner
		// every icon is hidden.
		powerShotIndicator.SetActive( owner != null ? owner.powerups.shotHealthBoost != Powerups.defaultShotHealthBoost : false );
		reloadSpeedIndicator.SetActive( owner != null ? owner.powerups.reloadTime != Powerups.defaultReloadTime : false );
		// The revealer icon is always hidden.
		revealerIndicator.SetActive( false );
		runSpeedIndicator.SetActive( owner != null ? owner.powerups.runVelocity != Powerups.defaultRunVelocity : false );
		// The shield shows whenever health is above 1, not by comparing against a default.
		shieldIndicator.SetActive( owner != null ? owner.mortality.health > 1 : false );
		shotSpeedIndicator.SetActive( owner != null ? owner.powerups.shotVelocity != Powerups.defaultShotVelocity : false );
		splitShotIndicator.SetActive( owner != null ? owner.powerups.splitShot != Powerups.defaultSplitShot : false );
		abilityRechargeIndicator.SetActive( owner != null ? owner.powerups.abilityRecharge != Powerups.defaultAbilityRecharge : false );
		diagonalShotIndicator.SetActive( owner != null ? owner.powerups.diagonal != Powerups.defaultDiagonal : false );
		silentStepsIndicator.SetActive( owner != null ? owner.powerups.silentSteps != Powerups.defaultSilentSteps : false );
	}

	public void HideMessage( Hashtable data = null )
	{
		var panel = messagePanel;
		
		// Killing running tweens first stops a pending show from finishing after this hide, or the
		// reverse.
		DOTween.Kill(panel.transform);
		panel.transform.localScale = Vector3.one;

		panel.transform.DOScale(hideScale, 0.25f).OnComplete(()=>
		{
			panel.SetActive(false);
		});
	}

	public void ShowMessage( string newMessage )
	{
		// Popup messages only appear in online play.
		if (!NetManager.shared.IsOnline())
		{
			return;
		}

		var panel = messagePanel;
		
		DOTween.Kill (panel.transform);
		panel.transform.localScale = Vector3.one;
		
		// Punch lasts 1 second with 6 vibrations and elasticity 0.75, after a 0.5 second delay.
		// The sound, text and activation happen in OnPlay, when the delay ends, so a HideMessage
		// during the delay kills the tween before the panel ever shows.
		panel.transform.DOPunchScale(punchScale, 1f, 6, 0.75f ).SetDelay(0.5f).OnPlay( ()=>
		{
			AudioManager.Play( messageAudio );

			messageLabel.text = newMessage;
			panel.SetActive(true);
		});
		
	}
	
	/// <summary>
	/// Static and driven by the current game mode. Example: score 20.4, ModifierValue suffix,
	/// modifier 30, short format gives "20/30" followed directly by UnitsShort(); long format adds
	/// a space and the upper-cased UnitsLong().
	/// </summary>
	public static string FormattedScore( float score, bool longFormat = false )
	{			
		// A format type matching neither case leaves the number empty.
		string formattedScore = string.Empty;
		
		switch(DataManager.shared.CurrentGameMode.scoreFormatType)
		{
			case ScoreFormatType.Integer:
				formattedScore = score.FloorInt().ToString();
				break;

			case ScoreFormatType.Float:
				// Float mode still floors, then pads to two digits: 7.9 becomes "07".
				formattedScore = string.Format("{0:00}", score.FloorInt());
				break;
		}
		
		string divider = string.Empty;
		string units   = string.Empty;
		
		switch(DataManager.shared.CurrentGameMode.scoreSuffixType)
		{
			case ScoreSuffixType.None:
				divider = string.Empty;
				units = string.Empty;
				break;
				
			case ScoreSuffixType.ModifierValue:
				divider = "/" + GameState.shared.mods.modifier; // i.e. "20/30"
				units = (longFormat)? " " + DataManager.shared.CurrentGameMode.UnitsLong().ToUpper() : DataManager.shared.CurrentGameMode.UnitsShort(); //  i.e. score is "20/30 Pts" or "20/30 Points"
				break;

			case ScoreSuffixType.ScoreValue:
				divider = " ";
				units = (longFormat)? " " + DataManager.shared.CurrentGameMode.ScoreLong().ToUpper(): DataManager.shared.CurrentGameMode.ScoreShort(); 
				break;
		}
		
		return formattedScore + divider + units;
	}

	private void UpdateUI( Hashtable data = null )
	{
		if (owner == null)
		{
			return;
		}

		scoreLabel.text = FormattedScore(owner.score);

		// Update label
		nicknameLabel.text = player.DisplayNickname(true, true);

		// Dimming applies only to a dead owner during an active round; between rounds the panel is
		// full brightness.
		if ((MatchSceneController.shared.matchState == MatchState.RoundActive) && owner.mortality.dead)
		{
			dimContainer.alpha = 0.5f;
		}
		else
		{
			dimContainer.alpha = 1f;
		}

		UpdateDetailLabel();
		// lastScore has not yet been updated at this point, so the comparison is against the
		// previous score.
		CheckForHigherScore(owner.score);
	}

	private void UpdateDetailLabel( Hashtable data = null )
	{
		var newDetailText = owner.characterInfo.Title();
		
		if (DataManager.shared.CurrentGameMode.showMatchKills)
		{
			// During an active round the round's kills are not yet in matchKills, so they are
			// added: 3 match kills and 2 round kills show 5.
			var matchKills = MatchSceneController.shared.matchState == MatchState.RoundActive ? owner.matchStats.matchKills+owner.matchStats.roundKills : owner.matchStats.matchKills;
			
			// The localized string is used as a format pattern with the kill count as its {0}
			// argument.
			newDetailText += string.Format(LocaleManager.Value("ui", "matchKills"), matchKills);
		}
		
		detailLabel.text = newDetailText;
	}

	private void CheckForHigherScore( float score )
	{
		if (Mathf.Floor(score) > Mathf.Floor(lastScore))
		{
			// Stopping first restarts the sequence on rapid scores instead of running two flashes
			// together; starting by name lets StopCoroutine stop it by name.
			StopFlashing();
			StartCoroutine("FlashScore");
		}
	}

	private void StopFlashing()
	{
		StopCoroutine("FlashScore");
		flasher.enabled = false;
	}

	private IEnumerator FlashScore()
	{
		// Each cycle is on then off for flashTime each; defaults give 3 × 2 × 0.02 = 0.12 seconds.
		for (int i = 0; i < flashCount; i++)
		{
			flasher.enabled = true;
			yield return flashTimeWait;
			flasher.enabled = false;
			yield return flashTimeWait;
		}

		StopFlashing();
	}
	
	public void NetTextMessageEvent( Hashtable data)
	{
		string playerGUID = (string)data["connectionGUID"];
		NetMessages messageType = (NetMessages)data["messageType"];

		// Matched by the owner's connection GUID rather than the event's index; owner must already
		// be set by a spawn.
		if(GameState.shared.PlayerForIndex(owner.playerIndex).connectionGUID == playerGUID)
		{
			switch(messageType)
			{
				case NetMessages.playAgain:
					// Besides the message, the owner's playAgain flag is set.
					owner.playAgain = true;
					ShowMessage(LocaleManager.Value("playerMessages", "playAgain"));
					break;
				case NetMessages.watchingReplay:
					ShowMessage(LocaleManager.Value("playerMessages", "watchingReplay"));
					break;
				case NetMessages.exportingReplay:
					ShowMessage(LocaleManager.Value("playerMessages", "exportingReplay"));
					break;
				case NetMessages.postRoundInfo:
					ShowMessage(LocaleManager.Value("playerMessages", "postRoundInfo"));
					break;
				// Both of these states clear any shown message.
				case NetMessages.doneWatchingReplay:
					HideMessage();
					break;
				case NetMessages.readyForNextRound:
					HideMessage();
					break;
			}
		}
	}
	
	/// Demos
	public void ReplayStartedEvent(Hashtable data)
	{
		// Only the message group's alpha changes, so a panel shown before the replay reappears
		// when it finishes.
		messageGroup.alpha = 0f;
	}

	public void ReplayFinishedEvent(Hashtable data)
	{
		messageGroup.alpha = 1f;
	}
	
	public void MatchResetEvent( Hashtable data )
	{
	    HideMessage();
	    UpdateUI();
	}
	
	public void PlayerScoredEvent( Hashtable data )
	{
		// Runs before the index check, so every panel refreshes its mark on any player's score;
		// tied leaders all show it, and a zero score never does.
		winningIndicator.enabled = owner.score > 0 && owner.score >= GameState.shared.HighestScore();

		var playerIndex = (PlayerIndex)data["playerIndex"];
		
		if (this.playerIndex == playerIndex)
		{
			UpdateUI();
			// Set after UpdateUI so that CheckForHigherScore compared against the old value.
			lastScore = owner.score;
		}
	}

	public void PlayerSuicideEvent( Hashtable data )
	{
		var playerIndex = (PlayerIndex)data["playerIndex"];
		
		if (this.playerIndex == playerIndex)
		{
			UpdateUI();
		}
	}

	public void PlayerSpawnedEvent( Hashtable data )
	{
		var newOwner = (PlayerController)data["playerController"];

		if (this.playerIndex == newOwner.playerIndex)
		{
			owner = newOwner;
			
			var pColor = DataManager.ColorForPlayerIndex(this.playerIndex);
			
			// Score, shadow, flasher and nickname colors are set again on every spawn of this
			// player.
			scoreLabel.color = pColor;
			scoreLabel.GetComponent<Shadow>().effectColor = pColor.SetAlpha(Constants.TEXT_SHADOW_ALPHA);
			flasher.color = pColor.SetAlpha(0.5f);
			
			// The pose image list is indexed by this panel's player index.
			mug.sprite = owner.characterInfo.poseImages[(int)this.playerIndex];
			deathIndicator.enabled = false;

			player = GameState.shared.PlayerForIndex( this.playerIndex );
			nicknameLabel.color = pColor.SetAlpha(0.75f);
		}

		// Runs for every player's spawn, not only this panel's.
		UpdateUI();
	}

	public void PlayerKilledEvent( Hashtable data )
	{
		var playerIndex = (PlayerIndex)data["playerIndex"];

		if (this.playerIndex == playerIndex)
		{
			deathIndicator.enabled = true;
			
			rumble.StartRumble( 1f );
		}
		
		// Called for every kill so that dimming and kill counts refresh on all panels.
		UpdateUI();
	}
}
