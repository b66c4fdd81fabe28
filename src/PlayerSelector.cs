/*
 * Drives one player slot of a networked character-select screen. Each frame, HandleInput reads
 * this slot's Rewired input. Before a player exists, it sends a join message. After that, the
 * owning client sends UNET commands to change, lock or remove the character, or switches the
 * controller mapping locally. Synced results come back as EventManager notifications. These store
 * the SIGPlayer and call UpdateStatePostSync to choose a PlayerSelectorState. SetState then
 * redraws through UpdateUI, and DOTween slides and fades animate character and mapping changes.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using Rewired;
using UnityEngine.Networking;
using QUAMEBEX;

public class PlayerSelector : NetworkBehaviour
{
	public PlayerIndex playerIndex;

	/// <summary>
	/// Used in full for the character portrait slide, and divided by 16 for the smaller
	/// mapping-panel nudge.
	/// </summary>
	public float slideDistance = 1;
	public float slideTime = 0.25f;
	public bool inputEnabled = true;
	public PlayerSelectorState state = PlayerSelectorState.None;

	public GameObject playerPanel;

	public GameObject abilityPanel;
	public GameObject controlsPanel;
	public Text inputLabel;
	public Text abilityLabel;
	public Text nicknameLabel;
	public Image abilityIcon;
	public Image mugFrame;
	public Image mug;
	public Image mug2;
	public Image mugBG;
	public Image readyIndicator;
	public Image inputIcon;
	public RawImage bgParticles;

	public CanvasGroup controllerInputsPanel;
	public Text mappingTypeLabel;

	public Rumble rumble;

	/// <summary>
	/// Resting local position of both portrait images; slides start or end at this point plus or
	/// minus slideDistance.
	/// </summary>
	public Vector3 centerPosition;

	public AudioEvent joinAudio;
	public AudioEvent leaveAudio;
	public AudioEvent changeAudio;
	public AudioEvent readyAudio;
	public bool showAbilityDifficulty = true;

	[HideInInspector]
	public SIGPlayer player;
	Rewired.Player rewiredPlayer;

	TextGenerator textGenerator;
	TextGenerationSettings textGenerationSettings;

	ContainerPanel container;

	/// <summary>
	/// Resting position of the mapping panel, which each mapping change tweens back to; re-read
	/// whenever UpdateUI runs in ChoosingInputs.
	/// </summary>
	Vector3 controllerInputsPanelPosition;

	ControllerInputLabel[] controllerInputLabels;

	/// <summary>
	/// Set to -1 or 1 by a mapping change, or to 1 on entering ChoosingInputs. It is consumed and
	/// reset to 0 within the same HandleInput call.
	/// </summary>
	int changedMappingDirection;

	void Awake()
	{
		textGenerator = new TextGenerator();
		container = GetComponent<ContainerPanel>();
	}

	void Start()
	{
		player = null;

		rewiredPlayer = ControllerManager.shared.PlayerForIndex(playerIndex);

		controllerInputsPanelPosition = controllerInputsPanel.transform.localPosition;

		controllerInputLabels = GetComponentsInChildren<ControllerInputLabel>(true);

		changedMappingDirection = 0;

		// Spreads each slot's particles horizontally: for example, (int)playerIndex 0 gives x =
		// -32 and 2 gives x = 0.
		bgParticles.transform.localPosition = new Vector3((16 * (int)playerIndex) -32, bgParticles.transform.localPosition.y, bgParticles.transform.localPosition.z);

		UpdateUI();
	}

	void OnEnable()
	{
		// Listeners are registered in OnEnable, which runs before Start, so UpdateUI can be called
		// before controllerInputLabels is filled.
		EventManager.shared.StartListening(this, Notifications.PlayerAddedEvent, PlayerAddedEvent);
		EventManager.shared.StartListening(this, Notifications.PlayerRemovedEvent, PlayerRemovedEvent);
		EventManager.shared.StartListening(this, Notifications.PlayerChangedCharacterEvent, PlayerChangedCharacterEvent);
		EventManager.shared.StartListening(this, Notifications.PlayerLockedCharacterEvent, PlayerLockedCharacterEvent);
		EventManager.shared.StartListening(this, Notifications.PlayerChangedEvent, PlayerChangedEvent);
		EventManager.shared.StartListening(this, Notifications.ControllersReassignedEvent, UpdateUI);

		Tools.EnabledEvent(this);
	}

	/// <summary>
	/// Set after sending a join request so that the held Submit/Start press does not also act on
	/// the new player; it clears only once both buttons are released.
	/// </summary>
	bool skipNextInput = false;

	void OnDisable()
	{
		Tools.DisabledEvent(this);
	}

	/// <summary>
	/// The characterInfo argument is not read; only the title colour is set from the slot's index.
	/// </summary>
	void SetCharacter(CharacterInfo characterInfo)
	{
		container.SetTitleColor(DataManager.ColorForPlayerIndex(playerIndex));
	}

	void SetState(PlayerSelectorState newState)
	{
		// Rumble fires only on a real change; UpdateStatePostSync calls SetState(state) just to
		// redraw.
		bool stateChanged = state != newState;

		state = newState;

		UpdateUI();

		if (stateChanged)
		{
			TransitionEffect ();
		}
	}

	void Update()
	{
		HandleInput();
	}

	/// <summary>
	/// Runs on the server: updates GameState, then SyncPlayers pushes the new player list to
	/// clients.
	/// </summary>
	[Command]
	void CmdAddPlayer(string connectionGUID)
	{
		GameState.shared.AddPlayer(playerIndex, SIGPlayerType.Local, connectionGUID);

		NetMessenger.shared.SyncPlayers();
	}

	[Command]
	void CmdRemovePlayer()
	{
		GameState.shared.RemovePlayer(playerIndex);

		NetMessenger.shared.SyncPlayers();
	}

	[Command]
	void CmdLockCharacter(bool isLocked)
	{
		GameState.shared.LockCharacterForPlayerIndex(playerIndex, isLocked);

		NetMessenger.shared.SyncPlayers();
	}

	[Command]
	void CmdChangeCharacter(int direction)
	{
		// Forwards to a ClientRpc so every client applies the character step itself; unlike the
		// other commands, no SyncPlayers call follows.
		RpcChangeCharacter(direction);
	}

	[ClientRpc]
	void RpcChangeCharacter(int direction)
	{
		GameState.shared.ChangeCharacterForPlayerIndex(playerIndex, direction, false, false);
	}

	public void HandleInput()
	{
		if (!inputEnabled)
		{
			return;
		}

		if (!ControllerManager.shared.assignerPlayer.isPlaying)
		{
			return;
		}

		if (player == null)
		{
			// In challenge mode, only one human may join; once any player exists, empty slots
			// ignore input.
			if (GameState.shared.mods.challengeMode && GameState.shared.players.Count > 0)
			{
				return;
			}

			// Only the lowest unused slot answers a join, so joining fills slots in order.
			if (playerIndex == GameState.shared.FirstUnusedPlayerIndex() && ControllerManager.shared.AssignerJoined(playerIndex))
			{
				PlayerIndexMessage playerIndexMessage = new PlayerIndexMessage();
				playerIndexMessage.playerIndex = (int)playerIndex;
				playerIndexMessage.intValue = NetManager.shared.client.connection.connectionId;
				playerIndexMessage.stringValue = NetManager.shared.GUID();
				// The slot is filled only later, when a PlayerAddedEvent for this index arrives.
				NetManager.shared.client.Send((short)NetMessages.addPlayerForConnection, playerIndexMessage);

				skipNextInput = true;
			}
			return;
		}

		if (skipNextInput)
		{
			if (!rewiredPlayer.GetButton("Submit") && !rewiredPlayer.GetButton("Start"))
			{
				skipNextInput = false;
			}
			return;
		}

		// Only the client owning this networked object may send commands for the slot.
		if (!hasAuthority)
		{
			return;
		}

		if (rewiredPlayer.GetButtonUp("Submit") || rewiredPlayer.GetButtonUp("Start"))
		{
			// A joystick press on the character screen opens the mapping screen instead of
			// locking. Any other press locks the character if it is not already locked, including
			// Submit on the mapping screen.
			if (state == PlayerSelectorState.ChoosingPlayer && rewiredPlayer.controllers.GetLastActiveController().type == ControllerType.Joystick)
			{
				AudioManager.Play(joinAudio);
				// Makes the mapping block below run in this same call, which refreshes the label
				// and slides the panel in.
				changedMappingDirection = 1;
				SetState(PlayerSelectorState.ChoosingInputs);
			}
			else if (!player.characterLocked)
			{
				CmdLockCharacter(true);
			}
		}

		if (!player.characterLocked)
		{
			if (state == PlayerSelectorState.ChoosingPlayer)
			{
				if (rewiredPlayer.GetButtonDown("Left"))
				{
					CmdChangeCharacter(-1);
				}

				if (rewiredPlayer.GetButtonDown("Right"))
				{
					CmdChangeCharacter(1);
				}
			}

			if (state == PlayerSelectorState.ChoosingInputs)
			{
				if (rewiredPlayer.GetButtonDown("Left"))
				{
					player.controllerMappingType -= 1;
					changedMappingDirection = -1;
				}
				if (rewiredPlayer.GetButtonDown("Right"))
				{
					player.controllerMappingType += 1;
					changedMappingDirection = 1;
				}

				if (changedMappingDirection != 0)
				{
					// Keeps the mapping type within 0 to mappingTypesCount - 1.
					player.controllerMappingType = player.controllerMappingType.Wrap(0, ControllerManager.shared.mappingTypesCount - 1);

					ControllerManager.shared.SetMappingType(playerIndex, player.controllerMappingType);

					AudioManager.Play(changeAudio);

					UpdateInputLabels();

					mappingTypeLabel.text = string.Format(LocaleManager.Value("ui", "controllerType"), player.controllerMappingType);
					// With slideDistance 1 and direction -1, the panel starts 0.0625 units left,
					// then moves back and fades in over 0.1 s.
					controllerInputsPanel.transform.localPosition = controllerInputsPanelPosition + Vector3.right * changedMappingDirection * (slideDistance / 16f);
					(controllerInputsPanel.transform.DOLocalMove(controllerInputsPanelPosition, 0.1f)).SetRelative (false);
					controllerInputsPanel.alpha = 0;
					(controllerInputsPanel.DOFade(1, 0.1f)).SetRelative(false).SetEase(Ease.OutSine);

					changedMappingDirection = 0;
				}
			}
		}

		// Cancel backs out one layer at a time: unlock, then leave the mapping screen, then remove
		// the player.
		if (rewiredPlayer.GetButtonUp("Cancel"))
		{
			if (player.characterLocked)
			{
				CmdLockCharacter(false);
				AudioManager.Play(leaveAudio);
			}
			else if (state == PlayerSelectorState.ChoosingInputs)
			{
				SetState(PlayerSelectorState.ChoosingPlayer);
				AudioManager.Play(leaveAudio);
			}
			else
			{
				CmdRemovePlayer();
			}
		}
	}

	void UpdatePlayerUI()
	{
		if (player.randomCharacter)
		{
			container.SetTitle(LocaleManager.Value("ui", "random").ToUpper());
			mug.color = DataManager.ColorForPlayerIndex(playerIndex);

			abilityLabel.text = string.Empty;
			abilityIcon.sprite = null;
		}
		else
		{
			container.SetTitle(player.characterInfo.Title().ToUpper());
			mug.color = Color.white;

			abilityLabel.text = string.Format("{0} {1}{2}", (player.characterInfo.ability.Title().ToUpper() + ":").WrapTextWithColor(DataManager.ColorForPlayerIndex(playerIndex)), showAbilityDifficulty ? player.characterInfo.DifficultyLabel() + "\n" : string.Empty, player.characterInfo.ability.Description());
			abilityIcon.sprite = player.characterInfo.ability.icon;
		}

		nicknameLabel.color = DataManager.ColorForPlayerIndex(playerIndex);
		nicknameLabel.text = player.DisplayNickname();

		inputLabel.text = ControllerManager.shared.ControllerNameForPlayer(player);
		inputIcon.sprite = ControllerManager.shared.ControllerSpriteForPlayer(player);

		mugFrame.color = DataManager.ColorForPlayerIndex(playerIndex);
		mugBG.color = DataManager.ColorForPlayerIndex(playerIndex);

		// poseImages must hold an entry for every player index used.
		mug.sprite = player.randomCharacter ? DataManager.shared.randomCharacterInfo.poseImages[(int)playerIndex] : player.characterInfo.poseImages[(int)playerIndex];

		readyIndicator.color = DataManager.ColorForPlayerIndex(playerIndex);

		bgParticles.color = Color.Lerp(DataManager.ColorForPlayerIndex(playerIndex), Color.white, 0.5f).SetAlpha(0.75f);

		controlsPanel.GetComponent<Image>().color = DataManager.ColorForPlayerIndex(playerIndex);

		textGenerationSettings = abilityLabel.GetGenerationSettings(abilityLabel.rectTransform.rect.size);
		// Fits the ability panel height to the wrapped text's preferred height plus 12 units of
		// padding.
		abilityPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(abilityPanel.GetComponent<RectTransform>().sizeDelta.x, textGenerator.GetPreferredHeight(abilityLabel.text, textGenerationSettings) + 12);
	}

	void UpdateUI(Hashtable data = null)
	{
		container.SetArrowsOn(state == PlayerSelectorState.ChoosingPlayer);
		// Controls are shown only to local players while they are choosing.
		controlsPanel.SetActive((state == PlayerSelectorState.ChoosingPlayer || state == PlayerSelectorState.ChoosingInputs) && player != null && player.type == SIGPlayerType.Local);

		// Relies on enum order: every state from ChoosingPlayer onward shows the player panel.
		playerPanel.gameObject.SetActive(state >= PlayerSelectorState.ChoosingPlayer);

		controllerInputsPanel.gameObject.SetActive(state == PlayerSelectorState.ChoosingInputs);

		readyIndicator.gameObject.SetActive(state == PlayerSelectorState.Ready);

		switch (state)
		{
			case PlayerSelectorState.None:
				container.SetTitle(string.Empty);
				inputLabel.text = string.Empty;
				abilityLabel.text = Tools.FormatText(string.Format(LocaleManager.Value("ui", "joinInstructions"), string.Join(" / ", ControllerManager.shared.UnusedKeysForAction("Submit").ToArray())));

				// In challenge mode, slots after the first show a bot placeholder instead of join
				// instructions.
				if (GameState.shared.mods.challengeMode && playerIndex > 0)
				{
					abilityLabel.text = Tools.FormatText(string.Format(LocaleManager.Value("ui", "botPlaceholder"), DataManager.shared.TitleForBotSkill(GameState.shared.mods.botSkill)));
				}
				break;
			case PlayerSelectorState.ChoosingPlayer:
				if (player == null)
				{
					break;
				}

				// Null until Start has run, because events may arrive first.
				if (controllerInputLabels == null)
				{
					break;
				}

				UpdateInputLabels();

				UpdatePlayerUI();

				break;
			case PlayerSelectorState.ChoosingInputs:
				abilityLabel.text = string.Empty;

				inputIcon.sprite = ControllerManager.shared.ControllerSpriteForPlayer(player);

				UpdateInputLabels();

				// Records the panel's position on entry so that mapping slides return here.
				controllerInputsPanelPosition = controllerInputsPanel.transform.localPosition;
				break;
			case PlayerSelectorState.Ready:
				abilityLabel.text = string.Empty;
				break;
		}

		// Hides the ability panel when there is no text, and always hides it for non-local
		// players.
		abilityPanel.gameObject.SetActive(!string.IsNullOrEmpty(abilityLabel.text));

		if (player != null && player.type != SIGPlayerType.Local)
		{
			abilityPanel.gameObject.SetActive(false);
		}
	}

	void UpdateInputLabels()
	{
		for (int i = 0; i < controllerInputLabels.Length; i++)
		{
			controllerInputLabels[i].SetPlayerIndex(playerIndex);
		}
	}

	public void PlayerChangedEvent(Hashtable data)
	{
		// The data must also carry "player" and "direction", which PlayerChangedCharacterEvent
		// reads.
		if ((PlayerIndex)data["playerIndex"] != playerIndex)
		{
			return;
		}

		PlayerChangedCharacterEvent(data);
	}

	public void PlayerAddedEvent(Hashtable data)
	{
		SIGPlayer player = (SIGPlayer)data["player"];

		// The matching slot adopts the player and resets its mapping to 0 without redrawing; the
		// state leaves None when a later character or lock event calls UpdateStatePostSync. Other
		// slots redraw, for example to rebuild the list of unused Submit keys shown in their join
		// instructions.
		if (player.playerIndex == playerIndex)
		{
			AudioManager.Play(joinAudio);
			ControllerManager.shared.SetMappingType(playerIndex, 0);
			this.player = player;
		}
		else
		{
			UpdateUI();
		}
	}

	public void PlayerRemovedEvent(Hashtable data)
	{
		SIGPlayer player = (SIGPlayer)data["player"];

		if (player.playerIndex == playerIndex)
		{
			AudioManager.Play(leaveAudio);
			ControllerManager.shared.SetMappingType(playerIndex, 0);
			// Also resets the mapping stored on the removed player object, so a rejoin starts at
			// type 0.
			player.controllerMappingType = 0;
			this.player = null;
			SetState(PlayerSelectorState.None);
		}
		else
		{
			UpdateUI();
		}
	}

	public void PlayerChangedCharacterEvent(Hashtable data)
	{
		SIGPlayer player = (SIGPlayer)data["player"];
		int direction = (int)data["direction"];

		if (player.playerIndex == playerIndex)
		{
			this.player = player;
			SetCharacter(this.player.characterInfo);

			// mug2 keeps the outgoing portrait, because UpdatePlayerUI below replaces mug.sprite.
			mug2.sprite = mug.sprite;

			if (direction != 0)
			{
				AudioManager.Play(changeAudio);

				// Stops running tweens so that rapid presses restart the slide cleanly instead of
				// stacking.
				DOTween.Kill(mug2.transform);
				DOTween.Kill(mug2);
				DOTween.Kill(mug.transform);
				DOTween.Kill(mug);

				mug2.transform.localPosition = centerPosition;
				mug2.color = mug.color;
				(mug2.transform.DOLocalMove(centerPosition + Vector3.right * slideDistance * -direction, slideTime)).SetRelative(false).SetEase(Ease.OutCubic);
				(mug2.DOColor(Color.clear, slideTime)).SetRelative(false);

				// With direction 1, the old portrait moves to centre minus slideDistance and fades
				// out, while the new one enters from centre plus slideDistance; the new portrait's
				// target colour matches the one UpdatePlayerUI sets.
				mug.transform.localPosition = centerPosition + (Vector3.right * slideDistance * direction);
				mug.color = Color.clear;
				(mug.transform.DOLocalMove(centerPosition, slideTime)).SetRelative(false).SetEase(Ease.OutCubic);
				(mug.DOColor(player.randomCharacter ? DataManager.ColorForPlayerIndex(playerIndex) : Color.white, slideTime)).SetRelative(false);
			}

			UpdatePlayerUI();

			UpdateStatePostSync();
		}
	}

	public void PlayerLockedCharacterEvent(Hashtable data)
	{
		SIGPlayer player = (SIGPlayer)data["player"];

		if (player.playerIndex == playerIndex)
		{
			AudioManager.Play(joinAudio);

			this.player = player;

			UpdateStatePostSync();
		}
	}

	void UpdateStatePostSync()
	{
		// Maps the synced player onto a screen state; a lock always wins.
		if (player.characterLocked)
		{
			SetState(PlayerSelectorState.Ready);
		}
		else if (state == PlayerSelectorState.None)
		{
			SetState(PlayerSelectorState.ChoosingPlayer);
		}
		else if (state == PlayerSelectorState.ChoosingPlayer || state == PlayerSelectorState.ChoosingInputs)
		{
			SetState(state);
		}
		else if (state == PlayerSelectorState.Ready)
		{
			// Unlocking from Ready returns local joystick players to the mapping screen and
			// everyone else to character choice.
			if (player.type == SIGPlayerType.Local && rewiredPlayer.controllers.GetLastActiveController().type == ControllerType.Joystick)
			{
				SetState(PlayerSelectorState.ChoosingInputs);
			}
			else
			{
				SetState(PlayerSelectorState.ChoosingPlayer);
			}
		}
	}

	void TransitionEffect()
	{
		this.rumble.StartRumble(1);
	}
}
