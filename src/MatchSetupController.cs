/*
 * Runs a stepwise match setup screen that moves through the game mode, planet, map, options,
 * players and continue stages, with Submit stepping forward and Cancel stepping back or leaving
 * for the title scene. All chosen settings live in shared state (GameState.shared.mods and
 * NetManager.shared.remoteSlots); the public step and toggle methods change that state, and
 * UpdateUI reads it again every frame to refresh the option widgets. Awake resets the settings
 * unless the last match's settings are being reused, then builds the planet previews. Start
 * subscribes to planet and map events and opens at the first stage or, when resuming, at the last.
 * A planet index of -1 means a random planet, and every planet change goes through the
 * PlanetChangedEvent notification.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using DG.Tweening;
using QUAMEBEX;

public class MatchSetupController : MenuController {
  public Text tooltipLabel;
  public ContainerPanel modeContainer;
  public Image modeIcon;
  public Text modeDescription;
  public ContainerPanel planetContainer;
  public Text planetName;
  public GameObject randomPlanet;
  public GameObject planetImage;
  public GameObject playedPlanetImage;
  public MapSelector mapSelector;
  public ContainerPanel optionsContainer;
  public OptionItem modifierOption;
  public OptionItem powerupsOption;
  public OptionItem abilitiesOption;
  public ContainerPanel playersContainer;
  public OptionItem botsOption;
  public OptionItem botSkillOption;
  public OptionItem remoteOption;
  public OptionItem regionOption;
  public OptionItem privateOption;
  public ContainerPanel continueContainer;
  public Button continueButton;

  public GameObject authorContainer;
  public Text authorLabel;
  public CanvasGroup authorCanvasGroup;
  public Camera planetCamera;
  public AudioEvent incrementAudio;
  public AudioEvent decrementAudio;
  public AudioEvent errorAudio;
  /// <summary>
  /// Current stage. SetState copies the old value into lastState, and each stage compares the two
  /// to choose whether its panel transitions in or the following stage's panel transitions out.
  /// </summary>
  MatchSetupState state;
  MatchSetupState lastState;
  /// <summary>
  /// Planets from Tools.GetPlanets(true). selectedPlanetIndex indexes this array, and each planet's
  /// camera waypoint is keyed by its GUID.
  /// </summary>
  PlanetInfo[] planets;
  /// <summary>
  /// Cleared by StartMatch and Back so controller input stops acting while the scene transitions
  /// out. UpdateUI still runs while it is false.
  /// </summary>
  bool inputAllowed;
  CameraWaypointer planetWaypointer;
  /// <summary>
  /// Handle initial awake state.
  /// </summary>
  public override void Awake () {
		base.Awake();
    // If we're loading from last match, do NOT reset game modifiers - otherwise, do so.
    if (!GameState.shared.useLastMatchSettings) {
      GameState.shared.mods.Reset();
      GameState.shared.mods.selectedGameMode = 0;
      NetManager.shared.remoteSlots = 0;
    }
    // Whichever container Start will focus first (the mode container on a fresh setup, the
    // continue button when resuming) is the one whose AudioPlayer gets skipFirstPlay set.
    modeContainer.GetComponent<AudioPlayer>().skipFirstPlay = !GameState.shared.useLastMatchSettings;
    continueButton.GetComponent<AudioPlayer>().skipFirstPlay = GameState.shared.useLastMatchSettings;
    //setup initial game mode
    SetupPlanets();
    GameModeChanged();
    // A zero increment leaves the count as it is but clamps it to 0..3 and sets the remote
    // option's arrow states.
    UpdateRemotePlayersCount(0);
    inputAllowed = true;
  }
  /// <summary>
  /// Initial setup.
  /// </summary>
  void Start () {
    ControllerManager.shared.Reset();
    NetManager.shared.ResetHost();
    EventManager.shared.StartListening(this, Notifications.PlanetChangedEvent, PlanetChangedEvent);
    EventManager.shared.StartListening(this, Notifications.MapSelectedEvent, MapSelectedEvent);
    // The stage is chosen before the resume flag is cleared. The flag is cleared so that later
    // game-mode changes in this scene reset the mode-specific settings again.
    SetState(GameState.shared.useLastMatchSettings ? MatchSetupState.Continue : MatchSetupState.GameMode);
    GameState.shared.useLastMatchSettings = false ;
    PlanetChangedEvent();
  }
  /// <summary>
  /// Setup planets based on game mode
  /// </summary>
  void SetupPlanets () {
    planets = Tools.GetPlanets(true);
    PlanetInfo planet;
    // Each planet preview is placed 8 units further along x from the camera. For example, index 2
    // sits at camera position + (16, 0, 0), and its waypoint lets PlanetChangedEvent move the
    // camera onto it.
    var offset = new Vector3(8, 0, 0);
    planetWaypointer = planetCamera.GetComponent<CameraWaypointer>();
    for (int i = 0; i < planets.Length; i++) {
      planet = planets[i];
      GameObject planetGO = (GameObject)Instantiate(Resources.Load(planet.assetPath, typeof(GameObject)));
      planetGO.transform.position = planetCamera.transform.position + offset * i;
      planetWaypointer.AddWayPoint(new KeyPosition(planet.GUID, planetGO.transform.position));
    }
    PlanetChangedEvent();
  }
  
  /// <summary>
  /// Handle input, where necessary.
  /// </summary>
  void Update () {
    if (inputAllowed) HandleInput();
    UpdateUI();
  }
  
  /// <summary>
  /// Updates the UI.
  /// </summary>
  void UpdateUI () {
    // Runs every frame. The modifier value is shown with the current mode's short unit text
    // appended.
    modifierOption.SetValue(GameState.shared.mods.modifier.ToString() + DataManager.shared.CurrentGameMode.UnitsShort());
    powerupsOption.SetUsesIcons(GameState.shared.mods.powerupsTimer >= Constants.MAX_POWERUPS_TIMER);
    powerupsOption.SetIconValue(false);
    // A timer below MAX_POWERUPS_TIMER is shown in seconds (10 shows "10s"). At or above the
    // maximum the option switches to icons and shows OFF.
    powerupsOption.SetValue(GameState.shared.mods.powerupsTimer < Constants.MAX_POWERUPS_TIMER ? string.Format("{0}s", GameState.shared.mods.powerupsTimer) : LocaleManager.OFF);
    abilitiesOption.SetIconValue(GameState.shared.mods.abilitiesOn);
    botsOption.SetEditable(Constants.FEATURES[Features.BOTS]);
    botsOption.SetValue(GameState.shared.mods.numberOfBotsAllowed.ToString());
    // Bot skill can be edited only while the bots feature is on and at least one bot is allowed.
    botSkillOption.SetEditable(Constants.FEATURES[Features.BOTS] && GameState.shared.mods.numberOfBotsAllowed > 0);
    botSkillOption.SetValue(DataManager.shared.TitleForBotSkill(GameState.shared.mods.botSkill));
    remoteOption.SetEditable((Constants.FEATURES[Features.NET] && (Constants.FEATURES[Features.PUBLICSERVER] || Constants.FEATURES[Features.PRIVATESERVER])));
    // Zero remote slots shows the localized "directIP" text instead of a number.
    remoteOption.SetValue(NetManager.shared.remoteSlots <= 0 ? LocaleManager.Value("ui", "directIP") : NetManager.shared.remoteSlots.ToString());
    // The private toggle needs networking, both server features and at least one remote slot. The
    // region option needs networking and at least one remote slot.
    privateOption.SetEditable(Constants.FEATURES[Features.NET] && Constants.FEATURES[Features.PRIVATESERVER] && Constants.FEATURES[Features.PUBLICSERVER] && NetManager.shared.remoteSlots > 0);
    privateOption.SetIconValue(GameState.shared.mods.privateServer);
    regionOption.SetEditable(Constants.FEATURES[Features.NET] && NetManager.shared.remoteSlots > 0);
    // The author badge shows only while the map selector is visible and the current map has a
    // non-empty author.
    authorContainer.SetActive(mapSelector.IsVisible() && !string.IsNullOrEmpty(GameState.shared.mapInfo.author));
    UIManager.UpdateTooltip(tooltipLabel, EventSystem.current.currentSelectedGameObject);
  }
	
  /// <summary>
  /// Handle input.
  /// </summary>
  void HandleInput () {
    // Shared.
    if (state == MatchSetupState.GameMode) {
      // Left and Right change values only in the GameMode and Planet stages.
      if (ControllerManager.shared.IsHeldByAnyone("Left")) GetPreviousGameMode();
      if (ControllerManager.shared.IsHeldByAnyone("Right")) GetNextGameMode();
    }
    if (state == MatchSetupState.Planet) {
      if (ControllerManager.shared.IsHeldByAnyone("Left")) GetPreviousPlanet();
      if (ControllerManager.shared.IsHeldByAnyone("Right")) GetNextPlanet();
    }
    if (ControllerManager.shared.WasPressedByAnyone("Cancel")) {
      // Cancel steps back one stage through enum arithmetic, which relies on the stages being
      // consecutive values from GameMode to Continue. From GameMode it leaves the screen through
      // Back.
      if (state > MatchSetupState.GameMode)
        SetState(state - 1);
      else Back();
    }
    if (ControllerManager.shared.WasPressedByAnyone("Submit")) {
      // Submit advances until Continue and does nothing on Continue itself. The match starts only
      // through StartMatch.
      if (state < MatchSetupState.Continue)
        SetState(state + 1);
    }
  }
  /// <summary>
  /// A map was selected.
  /// </summary>
  /// <param name="data">Data.</param>
  void MapSelectedEvent (Hashtable data) {
    // The payload must contain a "mapInfo" entry of type MapInfo. An empty author leaves the label
    // untouched, and UpdateUI hides the badge.
    var mapInfo = (MapInfo)data["mapInfo"];
    if (!string.IsNullOrEmpty(mapInfo.author)) {
      authorLabel.text = string.Format(LocaleManager.Value("ui", "mapAuthor"), mapInfo.author);
      // Running tweens are killed first so that repeated selections restart cleanly from alpha 0
      // and a vertical scale of 0.1.
      DOTween.Kill(authorCanvasGroup);
      DOTween.Kill(authorContainer.transform);
      authorCanvasGroup.alpha = 0;
      authorCanvasGroup.DOFade(1, 0.25f);
      authorContainer.transform.localScale = new Vector3(1, 0.1f, 1);
      authorContainer.transform.DOScale(Vector3.one, 0.25f);
    }
  }
  /// <summary>
  /// Sets the state and updates UI elements.
  /// </summary>
  /// <param name="newState">New state.</param>
  void SetState (MatchSetupState newState) {
    lastState = state;
    state = newState;
    // Every panel is unfocused and has its arrows turned off. The switch below then re-enables
    // only the current stage.
    modeContainer.SetFocused(false);
    modeContainer.SetArrowsOn(false);
    planetContainer.SetFocused(false);
    planetContainer.SetArrowsOn(false);
    mapSelector.SetFocused(false);
    mapSelector.SetArrowsOn(false);
    optionsContainer.SetFocused(false);
    optionsContainer.SetArrowsOn(false);
    playersContainer.SetFocused(false);
    playersContainer.SetArrowsOn(false);
    continueContainer.SetFocused(false);
    continueContainer.SetArrowsOn(false);
    // Panels for the current stage and every earlier stage stay visible, so the screen builds up
    // as the player advances.
    modeContainer.SetVisible(state >= MatchSetupState.GameMode);
    planetContainer.SetVisible(state >= MatchSetupState.Planet);
    mapSelector.SetVisible(state >= MatchSetupState.Map);
    mapSelector.SetInteractable(state >= MatchSetupState.Map);
    optionsContainer.SetVisible(state >= MatchSetupState.Options);
    // Options, players and continue are interactable only at stages from their own up to, but not
    // including, TrackAuthoring.
    optionsContainer.SetInteractable(state >= MatchSetupState.Options && state < MatchSetupState.TrackAuthoring);
    playersContainer.SetVisible(state >= MatchSetupState.Players);
    playersContainer.SetInteractable(state >= MatchSetupState.Players && state < MatchSetupState.TrackAuthoring);
    continueContainer.SetVisible(state >= MatchSetupState.Continue);
    continueContainer.SetInteractable(state >= MatchSetupState.Continue && state < MatchSetupState.TrackAuthoring);
    // Each stage focuses its panel and gives it the EventSystem selection. Moving forward
    // transitions the stage's own panel in. Moving back transitions out the panel of the following
    // stage. For example, going from Map back to Planet gives lastState Map > Planet, so
    // mapSelector.Transition(false) runs.
    switch (state) {
      case MatchSetupState.GameMode:
        modeContainer.SetFocused(true);
        modeContainer.SetArrowsOn(true);
        EventSystem.current.SetSelectedGameObject(modeContainer.gameObject);
        // GameMode has no earlier panel to bring in, so it only hides the planet panel when
        // arriving from a later stage.
        if (lastState > state) {
          planetContainer.GetComponent<Transitioner>().Transition(false);
        }
        break;
      case MatchSetupState.Planet:
        planetContainer.SetFocused(true);
        planetContainer.SetArrowsOn(true);
        EventSystem.current.SetSelectedGameObject(planetContainer.gameObject);
        if (lastState < state) {
          planetContainer.GetComponent<Transitioner>().Transition(true);
        } else {
          mapSelector.GetComponent<Transitioner>().Transition(false);
        }
        break;
      case MatchSetupState.Map: 
        mapSelector.SetFocused(true);
        mapSelector.SetArrowsOn(true);
        EventSystem.current.SetSelectedGameObject(mapSelector.gameObject);
        if (lastState < state) {
          mapSelector.GetComponent<Transitioner>().Transition(true);
        } else {
          optionsContainer.GetComponent<Transitioner>().Transition(false);
        }
        break;
      case MatchSetupState.Options:  
        optionsContainer.SetFocused(true);
        // The options and players stages make their containers interactable instead of turning on
        // arrows.
        optionsContainer.SetInteractable(true);
        EventSystem.current.SetSelectedGameObject(modifierOption.gameObject);
        if (lastState < state) {
          optionsContainer.GetComponent<Transitioner>().Transition(true);
        } else {
          playersContainer.GetComponent<Transitioner>().Transition(false);
        }
        break;
      case MatchSetupState.Players:  
        playersContainer.SetFocused(true);
        playersContainer.SetInteractable(true);
        // Selects the bots option if bots exist, otherwise the remote option if networking and
        // both server features are on, otherwise nothing.
        EventSystem.current.SetSelectedGameObject(Constants.FEATURES[Features.BOTS]? botsOption.gameObject : ((Constants.FEATURES[Features.NET] && Constants.FEATURES[Features.PRIVATESERVER] && Constants.FEATURES[Features.PUBLICSERVER])? remoteOption.gameObject : null));
        if (lastState < state) {
          playersContainer.GetComponent<Transitioner>().Transition(true);
        } else {
          continueContainer.GetComponent<Transitioner>().Transition(false);
        }
        break;
      case MatchSetupState.Continue: 
        continueContainer.SetFocused(true);
        EventSystem.current.SetSelectedGameObject(continueButton.gameObject);
        // Continue is the last stage, so there is no following panel to transition out when
        // arriving here.
        if (lastState < state) {
          continueContainer.GetComponent<Transitioner>().Transition(true);
        }
        break;
    }
  }
  
  /// <summary>
  /// Apply the current game mode.
  /// </summary>
  /// <param name="direction">Direction of the icon animation.</param>
  void GameModeChanged (int direction = 1) {
    // The planet list is fetched again each time the mode changes.
    planets = Tools.GetPlanets(true);
    // Mode-specific settings are reset to the new mode's defaults unless the last match's settings
    // are being reused.
    if (!GameState.shared.useLastMatchSettings) {
      GameState.shared.mods.ResetGameModeSpecifics(DataManager.shared.CurrentGameMode);
    }
    PlanetChangedEvent();
    modeIcon.sprite = DataManager.shared.CurrentGameMode.icon;
    modeIcon.GetComponent<SlideAndFlash>().Animate(direction);
    // The description is the formatted upper-case title wrapped in callout codes, then a newline,
    // then the mode's description.
    modeDescription.text = Tools.FormatText(Constants.CALLOUT_CODE_BEGIN + DataManager.shared.CurrentGameMode.Title(false).ToUpper() + Constants.CALLOUT_CODE_END) + "\n" + DataManager.shared.CurrentGameMode.Description(false);
    modifierOption.SetLabel(DataManager.shared.CurrentGameMode.Modifier());
    // For example, with 4 modes and selectedGameMode 3, increment is disabled and decrement is
    // enabled.
    modeContainer.SetCanDecrement(GameState.shared.mods.selectedGameMode > 0);
    modeContainer.SetCanIncrement(GameState.shared.mods.selectedGameMode < DataManager.shared.gameModes.Count - 1);
  }
  
  /// <summary>
  /// Display the previous game mode.
  /// </summary>
  public void GetPreviousGameMode () {
    // At index 0 only the error sound plays and nothing changes. The previous direction uses the
    // default animation direction of 1, and the next direction passes -1.
    if (GameState.shared.mods.selectedGameMode > 0) {
      GameState.shared.mods.selectedGameMode --;
      GameModeChanged();
      AudioManager.Play(decrementAudio);
    } else {
      AudioManager.Play(errorAudio);
    }
  }
  
  /// <summary>
  /// Display the next game mode.
  /// </summary>
  public void GetNextGameMode () {
    // Stops at the last index, gameModes.Count - 1.
    if (GameState.shared.mods.selectedGameMode < DataManager.shared.gameModes.Count - 1) {
      GameState.shared.mods.selectedGameMode ++;
      GameModeChanged(-1);
      AudioManager.Play(incrementAudio);
    } else {
      AudioManager.Play(errorAudio);
    }
  }
  /// <summary>
  /// Planets the changed event.
  /// </summary>
  /// <param name="data">Data.</param>
  void PlanetChangedEvent (Hashtable data = null) {
    // update bools
    GameState.shared.mods.randomPlanet = GameState.shared.mods.selectedPlanetIndex == -1;
    // update selector UI - "Play Last Planet" and arrows.
    planetContainer.SetCanDecrement(!GameState.shared.mods.randomPlanet && GameState.shared.mods.selectedPlanetIndex > -1);
    // With 5 planets, indices run from -1 (random) to 4. Right is allowed from random or from any
    // index below 4, and left is allowed from any index above -1. The data argument is ignored, so
    // the method can also be called directly.
    planetContainer.SetCanIncrement(GameState.shared.mods.randomPlanet || GameState.shared.mods.selectedPlanetIndex < (planets.Length - 1));
    // Update planet image and text - "3D"/"Random" and name.
    randomPlanet.SetActive(GameState.shared.mods.randomPlanet);
    planetImage.SetActive(!GameState.shared.mods.randomPlanet);
    // Both the image object and its RawImage are turned off for a random planet, and the
    // played-planet image is always hidden here.
    planetImage.GetComponent<RawImage>().enabled = !GameState.shared.mods.randomPlanet;
    planetName.text = DataManager.SelectedPlanetName(LocaleManager.Value("ui", "randomPlanet"));
    playedPlanetImage.SetActive(false);
    // The camera moves only for a concrete planet. Choosing random leaves the camera where it was.
    if (!GameState.shared.mods.randomPlanet) {
      PlanetInfo planet = planets[GameState.shared.mods.selectedPlanetIndex];
      planetWaypointer.MoveToWaypoint(planet.GUID);
    }
  }
  
  /// <summary>
  /// Display the previous Planet.
  /// </summary>
  public void GetPreviousPlanet () {
    // Stepping left from index 0 reaches -1, which means random. The change is broadcast as a
    // notification, so the handler subscribed in Start refreshes the UI.
    if (!GameState.shared.mods.randomPlanet && GameState.shared.mods.selectedPlanetIndex > -1) {
      GameState.shared.mods.selectedPlanetIndex --;
      EventManager.shared.TriggerEvent(Notifications.PlanetChangedEvent);
      AudioManager.Play(decrementAudio);
    } else {
      AudioManager.Play(errorAudio);
    }
  }
  
  /// <summary>
  /// Display the next Planet.
  /// </summary>
  public void GetNextPlanet () {
    // Forces the index to -1 while random is selected, so stepping right from random lands on the
    // first planet, index 0.
    if (GameState.shared.mods.randomPlanet) {
      GameState.shared.mods.selectedPlanetIndex = -1;
    }
    if (GameState.shared.mods.selectedPlanetIndex < (planets.Length - 1)) {
      GameState.shared.mods.selectedPlanetIndex ++;
      EventManager.shared.TriggerEvent(Notifications.PlanetChangedEvent);
      AudioManager.Play(incrementAudio);
    } else {
      AudioManager.Play(errorAudio);
    }
  }
  
  /// <summary>
  /// Update the modifier.
  /// </summary>
  /// <param name="increment">Increment.</param> e.g. points, orbs, holes, etc.
  public void UpdateModifier (int increment) {
    // The increment is a step count scaled by the mode's modifierIncrement. For example, with
    // limits (1, 10), modifierIncrement 3 and a modifier of 9, one step up gives 12, which is
    // clamped to 10 and disables further increments.
    var modifier = GameState.shared.mods.modifier;
    var min = (int)DataManager.shared.CurrentGameMode.modifierLimits.x;
    var max = (int)DataManager.shared.CurrentGameMode.modifierLimits.y;
    increment *= DataManager.shared.CurrentGameMode.modifierIncrement;
    // A step is applied only when the value is not already at the limit in that direction. The
    // clamp after it catches steps that overshoot.
    if (increment < 0 && modifier > min) {
      modifier += increment;
    } else if (increment > 0 && modifier < max) {
      modifier += increment;
    }
    modifier = Mathf.Clamp(modifier, min, max);
    modifierOption.SetCanIncrement(modifier < max);
    modifierOption.SetCanDecrement(modifier > min);
    GameState.shared.mods.modifier = modifier;
  }

  /// <summary>
  /// Update the time in seconds between power ups.
  /// </summary>
  /// <param name="increment">Increment.</param>
  public void UpdatePowerupsTimer (int increment) {
    // A zero increment only refreshes the arrow states. Reaching MAX_POWERUPS_TIMER is shown as
    // OFF by UpdateUI.
    GameState.shared.mods.powerupsTimer = Mathf.Clamp(GameState.shared.mods.powerupsTimer + increment, Constants.MIN_POWERUPS_TIMER, Constants.MAX_POWERUPS_TIMER);
    powerupsOption.SetCanIncrement(GameState.shared.mods.powerupsTimer < Constants.MAX_POWERUPS_TIMER);
    powerupsOption.SetCanDecrement(GameState.shared.mods.powerupsTimer > Constants.MIN_POWERUPS_TIMER);
  }

  /// <summary>
  /// Flips the stored powerupsOn flag. UpdateUI shows the powerups option from powerupsTimer, not
  /// from this flag.
  /// </summary>
  public void TogglePowerupsOn() {
    GameState.shared.mods.powerupsOn = !GameState.shared.mods.powerupsOn;
  }

  /// <summary>
  /// UpdateUI shows this flag as the abilities option's icon value.
  /// </summary>
  public void ToggleAbilitiessOn() {
    GameState.shared.mods.abilitiesOn = !GameState.shared.mods.abilitiesOn;
  }

  /// <summary>
  /// Update the number of remote players.
  /// </summary>
  /// <param name="increment">Increment.</param>
  public void UpdateRemotePlayersCount (int increment) {
    // Remote slots range from 0 to 3. Zero shows "directIP" and makes the private and region
    // options non-editable. A step past either end is ignored, so 3 + 1 stays 3.
    var remotePlayersCount = NetManager.shared.remoteSlots;
    var limit = 3;
    if (increment < 0 && remotePlayersCount > 0) {
      remotePlayersCount += increment;
    } else if (increment > 0 && remotePlayersCount < limit) {
      remotePlayersCount += increment;
    }
    if (remotePlayersCount < 0) remotePlayersCount = 0;
    if (remotePlayersCount > limit) remotePlayersCount = limit;
    remoteOption.SetCanDecrement(remotePlayersCount > 0);
    remoteOption.SetCanIncrement(remotePlayersCount < limit);
    NetManager.shared.remoteSlots = remotePlayersCount;
  }
  
  /// <summary>
  /// Flips privateServer, which UpdateUI shows as the private option's icon.
  /// </summary>
  public void TogglePrivateOn () {    
    GameState.shared.mods.privateServer = !GameState.shared.mods.privateServer;
  }
  
  /// <summary>
  /// Update the number of bots.
  /// </summary>
  /// <param name="increment">Increment.</param>
  public void UpdateBotsCount (int increment) {
    // Bots range from 0 to 3 and use the same guarded stepping as remote slots. At 0 the bot skill
    // option becomes non-editable.
    var botsCount = GameState.shared.mods.numberOfBotsAllowed;
    var limit = 3;
    if (increment < 0 && botsCount > 0) {
      botsCount += increment;
    } else if (increment > 0 && botsCount < limit) {
      botsCount += increment;
    }
    if (botsCount < 0) botsCount = 0;
    if (botsCount > limit) botsCount = limit;
    botsOption.SetCanDecrement(botsCount > 0);
    botsOption.SetCanIncrement(botsCount < limit);
    GameState.shared.mods.numberOfBotsAllowed = botsCount;
  }

  /// <summary>
  /// Update the skill (intelligence) of bots.
  /// </summary>
  /// <param name="increment">Increment.</param>
  public void UpdateBotSkill (int increment) {
    // Skill is clamped to 1..MAX_BOT_SKILL after stepping. For example, a skill of 1 stepped by -1
    // becomes 0 and is clamped back to 1.
    var botSkill = GameState.shared.mods.botSkill;
    botSkill += increment;
    if (botSkill < 1) botSkill = 1;
    if (botSkill > Constants.MAX_BOT_SKILL) botSkill = Constants.MAX_BOT_SKILL;
    botSkillOption.SetCanDecrement(botSkill > 1);
    botSkillOption.SetCanIncrement(botSkill < Constants.MAX_BOT_SKILL);
    GameState.shared.mods.botSkill = botSkill;
  }
  
  /// <summary>
  /// Starts the match.
  /// </summary>
  public void StartMatch () {
    // Input and UI navigation are turned off for the outgoing transition. Setting
    // useLastMatchSettings means that returning to this scene keeps the settings and opens at the
    // Continue stage.
    inputAllowed = false;
    EventSystem.current.sendNavigationEvents = false;
    GameState.shared.useLastMatchSettings = true;
    SetNextScene("PlayerSetupScene", false);
  }
  
  /// <summary>
  /// Back this instance.
  /// </summary>
  public void Back () {
    // Clears the shared game state before the animated transition to the title scene, so the next
    // visit starts from defaults.
    inputAllowed = false;
    GameState.shared.Reset();
    SetNextScene ("TitleScene", false);
  }
  
}
