/*
 * Runs a three-step challenge setup screen: pick a planet with left and right, then a map, then a
 * bot skill that starts the match. Start prepares the game mode and one camera waypoint per
 * planet, then sets the first step. The current step decides which panels are visible, focused and
 * interactable; Submit moves forward and Cancel steps back or leaves. Planet changes go through
 * the shared event manager, so the arrow methods only change the index and fire the event, and
 * PlanetChangedEvent redraws. Coming back from a match with useLastMatchSettings keeps the mods
 * and opens on the difficulty step.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Linq;
using System.Collections;
using DG.Tweening;
using QUAMEBEX;

public class ChallengeSetupController : MenuController
{
	#region Locals
	
	public Text tooltipLabel;
	
	public GameMode challengeMode;
	
	public ContainerPanel modeContainer;
	public Image modeIcon;
	public Text modeDescription;
	
	public ContainerPanel overallProgressContainer;
	public Slider overallProgressBar;
	public Text overallProgressLabel;
	
	public ContainerPanel planetContainer;
	public Text planetName;
	public GameObject planetImage;
	public GameObject playedPlanetImage;
	public Camera planetCamera;
	
	/// <summary>
	/// Taken from planetCamera in SetupPlanets; holds one waypoint per planet, keyed by the
	/// planet's GUID.
	/// </summary>
	private CameraWaypointer planetWaypointer;
	/// <summary>
	/// GameState.shared.mods.selectedPlanetIndex indexes into this array, so its length bounds the
	/// planet arrows and the planet lookups.
	/// </summary>
	private PlanetInfo[] planets;
	
	public GameObject authorContainer;
	public Text authorLabel;
	public CanvasGroup authorCanvasGroup;
	
	public MapSelector mapSelector;
	
	public ContainerPanel planetProgressContainer;
	public Slider planetProgressBar;
	public Text planetProgressLabel;
	
	public ContainerPanel difficultyContainer;
	public ChallengeProgress challengeDifficultyInfo;
	
	/// <summary>
	/// Seconds after any state change during which SelectBotSkill ignores calls.
	/// </summary>
	public float challengeStateDelay = 0.1f;
	
	public AudioEvent incrementAudio;
	public AudioEvent decrementAudio;
	public AudioEvent errorAudio;
	
	/// <summary>
	/// Cleared by StartMatch and Back, so no step or planet input is handled while the next scene
	/// loads; UpdateUI keeps running.
	/// </summary>
	private bool inputAllowed;
	
	private ChallengeSetupState state;
	private ChallengeSetupState lastState;
	/// <summary>
	/// Set by SetState; SelectBotSkill measures challengeStateDelay from this time.
	/// </summary>
	private float lastStateTime;
	
	#endregion
	
	#region Setup & Shutdown
	
	public override void Awake()
	{
		base.Awake();
		EventManager.shared.StartListening(this, Notifications.PlanetChangedEvent, PlanetChangedEvent);
		EventManager.shared.StartListening(this, Notifications.MapSelectedEvent, MapSelectedEvent);
		NetManager.shared.remoteSlots = 0;
		
		// On a fresh entry the planet panel skips its first sound; when returning with last
		// settings it plays.
		planetContainer.GetComponent<AudioPlayer>().skipFirstPlay = !GameState.shared.useLastMatchSettings;
	}
	
	private void Start()
	{
		ControllerManager.shared.Reset();
		SetupGameMode();
		SetupPlanets();
		inputAllowed = true;
		NetManager.shared.ResetHost();
		
		// The flag is read here and in SetupGameMode before being cleared, so a later visit starts
		// from the planet step again.
		SetState(GameState.shared.useLastMatchSettings ? ChallengeSetupState.Difficulty : ChallengeSetupState.Planet);
		GameState.shared.useLastMatchSettings = false;
		
		PlanetChangedEvent();
	}
	
	private void SetupGameMode()
	{
		if (!GameState.shared.useLastMatchSettings)
		{
			GameState.shared.mods.Reset();
			// Stores the index of the game mode whose GUID matches challengeMode; First throws if
			// no mode matches.
			GameState.shared.mods.selectedGameMode = DataManager.shared.gameModes.IndexOf(DataManager.shared.gameModes.Where(gm => gm.GUID == challengeMode.GUID).First());
			GameState.shared.mods.challengeMode = true;
			GameState.shared.mods.numberOfBotsAllowed = 3;
			GameState.shared.mods.randomPlanet = false;
			GameState.shared.mods.randomMap = false;
			GameState.shared.mods.ResetGameModeSpecifics(DataManager.shared.CurrentGameMode);
		}
		
		modeIcon.sprite = DataManager.shared.CurrentGameMode.icon;
		modeDescription.text = Tools.FormatText(Constants.CALLOUT_CODE_BEGIN + DataManager.shared.CurrentGameMode.Title(true).ToUpper() + Constants.CALLOUT_CODE_END) + "\n" + DataManager.shared.CurrentGameMode.Description(true);
	}
	
	private void SetupPlanets()
	{
		planets = Tools.GetPlanets(true);
		PlanetInfo planet;
		// Each planet is placed 8 units further along x from the camera, e.g. the third planet (i
		// = 2) sits 16 units to the right, and the waypointer slides the camera between these
		// spots.
		Vector3 offset = new Vector3(8f, 0f, 0f);
		planetWaypointer = planetCamera.GetComponent<CameraWaypointer>();
		for (int i = 0; i < planets.Length; i++)
		{
			planet = planets[i];
			GameObject planetObject = (GameObject)(Instantiate(Resources.Load(planet.assetPath, typeof(GameObject))));
			planetObject.transform.position = planetCamera.transform.position + offset * i;
			
			planetWaypointer.AddWayPoint(new KeyPosition(planet.GUID, planetObject.transform.position));
		}
		
		// planets must be filled before this call, because PlanetChangedEvent indexes into it.
		PlanetChangedEvent();
	}
	
	#endregion
	
	#region Update & Input
	
	private void Update()
	{
		if (inputAllowed)
		{
			HandleInput();
		}
		UpdateUI();
	}
	
	private void UpdateUI()
	{
		// Recomputed every frame, so the bar and label follow progress changes without an event.
		float overallPC = DataManager.shared.ChallengePercentageComplete(-1);
		overallProgressBar.value = overallPC;
		overallProgressLabel.text = LocaleManager.Value("ui", "overallProgress") + " - " + Constants.CALLOUT_BEGIN + overallPC.ToIntPercentage(true) + "%" + Constants.CALLOUT_END;
		
		// The author line only shows while the map selector is visible and the selected map names
		// an author.
		authorContainer.SetActive(mapSelector.IsVisible() && !string.IsNullOrEmpty(GameState.shared.mapInfo.author));
		
		UIManager.UpdateTooltip(tooltipLabel, EventSystem.current.currentSelectedGameObject);
	}
	
	private void HandleInput()
	{
		// Planet stepping is only handled on the planet step.
		if (state == ChallengeSetupState.Planet)
		{
			if (ControllerManager.shared.IsHeldByAnyone("Left", true))
			{
				GetPreviousPlanet();
			}
			if (ControllerManager.shared.IsHeldByAnyone("Right", true))
			{
				GetNextPlanet();
			}
		}
		
		if (ControllerManager.shared.WasPressedByAnyone("Cancel"))
		{
			if (state != ChallengeSetupState.Planet)
			{
				// Relies on the enum order Planet, Map, Difficulty: Cancel goes back one step, and
				// on the first step it leaves the screen.
				SetState(state - 1);
			}
			else
			{
				Back();
			}
		}
		if (ControllerManager.shared.WasPressedByAnyone("Submit"))
		{
			// Submit stops at Difficulty; the final choice comes through SelectBotSkill.
			if (state < ChallengeSetupState.Difficulty)
			{
				SetState(state + 1);
			}
		}
	}
	
	#endregion
	
	#region Custom Events
	
	private void MapSelectedEvent(Hashtable data)
	{
		// Expects a MapInfo under the "mapInfo" key; any other value type throws on the cast.
		MapInfo mapInfo = (MapInfo)data["mapInfo"];
		
		if (!String.IsNullOrEmpty(mapInfo.author))
		{
			authorLabel.text = String.Format(LocaleManager.Value("ui", "mapAuthor"), mapInfo.author);
			// Running tweens are killed first, so a quick second map change restarts the fade and
			// the vertical grow from their start values instead of stacking.
			DOTween.Kill(authorCanvasGroup);
			DOTween.Kill(authorContainer.transform);
			authorCanvasGroup.alpha = 0f;
			authorCanvasGroup.DOFade(1f, 0.25f);
			authorContainer.transform.localScale = new Vector3(1, 0.1f, 1);
			authorContainer.transform.DOScale(Vector3.one, 0.25f);
		}
		
		challengeDifficultyInfo.SetMap(mapInfo);
	}
	
	#endregion
	
	#region State Controls
	
	private void SetState(ChallengeSetupState newState)
	{
		// Every panel loses focus and arrows first, then visibility follows how far the flow has
		// got, and the switch below focuses only the current step's panel.
		lastState = state;
		state = newState;
		lastStateTime = Time.time;
		EventSystem.current.SetSelectedGameObject(null);
		modeContainer.SetFocused(false);
		modeContainer.SetArrowsOn(false);
		overallProgressContainer.SetFocused(false);
		overallProgressContainer.SetArrowsOn(false);
		planetContainer.SetFocused(false);
		planetContainer.SetArrowsOn(false);
		mapSelector.SetFocused(false);
		mapSelector.SetArrowsOn(false);
		planetProgressContainer.SetFocused(false);
		planetProgressContainer.SetArrowsOn(false);
		difficultyContainer.SetFocused(false);
		difficultyContainer.SetArrowsOn(false);
		
		overallProgressContainer.SetVisible(true);
		// Panels stay visible once reached: in Map the difficulty panel already shows but is not
		// interactable until Difficulty.
		planetContainer.SetVisible(state >= ChallengeSetupState.Planet);
		mapSelector.SetVisible(state >= ChallengeSetupState.Map);
		mapSelector.SetInteractable(state >= ChallengeSetupState.Map);
		planetProgressContainer.SetVisible(state >= ChallengeSetupState.Planet);
		planetProgressContainer.SetInteractable(false);
		difficultyContainer.SetVisible(state >= ChallengeSetupState.Map);
		difficultyContainer.SetInteractable(state >= ChallengeSetupState.Difficulty);
		
		switch (state)
		{
			case ChallengeSetupState.Planet:
				planetContainer.SetFocused(true);
				planetContainer.SetArrowsOn(true);
				EventSystem.current.SetSelectedGameObject(planetContainer.gameObject);
				
				// Map and difficulty panels transition out only when stepping back to Planet, and
				// in only when stepping forward into Map.
				if (lastState > state)
				{
					mapSelector.GetComponent<Transitioner>().Transition(false);
					difficultyContainer.GetComponent<Transitioner>().Transition(false);
				}
				break;
			
			case ChallengeSetupState.Map:
				mapSelector.SetFocused(true);
				mapSelector.SetArrowsOn(true);
				EventSystem.current.SetSelectedGameObject(mapSelector.gameObject);
				
				if (lastState < state)
				{
					mapSelector.GetComponent<Transitioner>().Transition(true);
					difficultyContainer.GetComponent<Transitioner>().Transition(true);
				}
				break;
				
			case ChallengeSetupState.Difficulty:
				difficultyContainer.SetFocused(true);
				difficultyContainer.SetInteractable(true);
				// Focus goes to the difficulty panel's firstSelected object rather than to the
				// panel itself.
				EventSystem.current.SetSelectedGameObject(difficultyContainer.firstSelected);
				break;
		}
	}
	
	private void PlanetChangedEvent(Hashtable data = null)
	{
		// The arrows are enabled by index bounds, e.g. with 4 planets, index 0 shows only
		// increment and index 3 shows only decrement.
		planetContainer.SetCanDecrement(GameState.shared.mods.selectedPlanetIndex > 0);
		planetContainer.SetCanIncrement(GameState.shared.mods.selectedPlanetIndex < planets.Length - 1);
		
		planetName.text = DataManager.SelectedPlanetName(LocaleManager.Value("ui", "randomPlanet"));
		
		playedPlanetImage.SetActive(false);
		
		// The stored index is used unchecked, so it must lie within planets.
		PlanetInfo planet = planets[GameState.shared.mods.selectedPlanetIndex];
		planetWaypointer.MoveToWaypoint(planet.GUID);
		
		// The same progress call as UpdateUI, narrowed to this planet.
		float planetPC = DataManager.shared.ChallengePercentageComplete(-1, planet);
		
		planetProgressBar.value = planetPC;
		
		planetProgressLabel.text = planet.Title(false) + " - " + Constants.CALLOUT_BEGIN + planetPC.ToIntPercentage(true) + "%" + Constants.CALLOUT_END;
	}
	
	public void GetPreviousPlanet()
	{	
		if (GameState.shared.mods.selectedPlanetIndex > 0)
		{
			GameState.shared.mods.selectedPlanetIndex--;
			// The new index is applied by PlanetChangedEvent through the listener added in Awake.
			EventManager.shared.TriggerEvent(Notifications.PlanetChangedEvent, null);
			
			AudioManager.Play(decrementAudio);
		}
		else
		{
			AudioManager.Play(errorAudio);
		}
	}
	
	public void GetNextPlanet()
	{	
		if (GameState.shared.mods.selectedPlanetIndex < planets.Length - 1)
		{
			GameState.shared.mods.selectedPlanetIndex++;
			EventManager.shared.TriggerEvent(Notifications.PlanetChangedEvent, null);
			
			AudioManager.Play(incrementAudio);
		}
		else
		{
			AudioManager.Play(errorAudio);
		}
	}
	
	public void SelectBotSkill(int skill)
	{
		// Calls that come too soon after a step change are dropped silently.
		if (Time.time - lastStateTime < challengeStateDelay)
		{
			return;
		}
		
		// A locked skill for the current planet plays the error sound and leaves the state
		// unchanged.
		if (DataManager.shared.ChallengeSkillLocked(skill, planets[GameState.shared.mods.selectedPlanetIndex]))
		{
			AudioManager.Play(errorAudio);
			return;
		}
		
		GameState.shared.mods.botSkill = skill;
		StartMatch();
	}
	
	public void StartMatch()
	{
		inputAllowed = false;
		EventSystem.current.sendNavigationEvents = false;
		// Setting the flag makes a return to this scene keep the current mods and reopen on the
		// difficulty step.
		GameState.shared.useLastMatchSettings = true;
		SetNextScene("PlayerSetupScene");
	}
	
	public void Back()
	{
		inputAllowed = false;
		// GameState is reset before leaving, so the title scene gets no challenge settings.
		GameState.shared.Reset();
		SetNextScene("TitleScene");
	}
	
	#endregion
}
