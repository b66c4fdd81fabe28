/*
 * Loads saved preferences into private fields on Awake, lets the option buttons change only those
 * fields, and pushes the fields back into every option item each frame in UpdateUI. Bloom,
 * vignette, volumes, locale and vibration take effect as soon as they are changed. Most of the
 * other values only take effect when Back writes the fields to PreferencesManager, saves, and
 * loads TitleScene. The keyboard-layout and network-settings panels each take focus away from the
 * main menu while open, and a Cancel press closes whichever panel is open before it leaves the
 * menu. The network port is edited one digit at a time directly in preferences, and the value read
 * when the panel opened is kept so Cancel can restore it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using QUAMEBEX;

public class OptionsController : MenuController {

	public Text tooltipLabel;
	public GameObject[] firstOptionSelected;
	public OptionItem localeOption;
	public OptionItem fullscreenOption;
	public OptionItem resolutionOption;
	public OptionItem bloomOption;
	public OptionItem vignetteOption;
	public OptionItem replaysOption;
	public OptionItem screenShakeOption;
	public OptionItem vibrationOption;
	public OptionItem customPhrasesOption;
	public OptionItem effectsVolumeOption;
	public OptionItem musicVolumeOption;
	public CanvasGroup menuCanvas;
    public ContainerPanel menuPanel;
	public Button keyboardLayoutsButton;
	public ContainerPanel keyboardLayoutsPanel;
	public GameObject keyboardLayoutsFirstSelected;
    [Header("Network Settings")]
    public Button networkSettingsButton;
    public ContainerPanel networkSettingsPanel;
    public GameObject networkSettingsFirstSelected;
    public Text networkPortLabel;
    public Text portLabel10000;
    public Text portLabel1000;
    public Text portLabel100;
    public Text portLabel10;
    public Text portLabel1;
    public Button port10000Up;
    public Button port10000Down;
    public Button port1000Up;
    public Button port1000Down;
    public Button port100Up;
    public Button port100Down;
    public Button port10Up;
    public Button port10Down;
    public Button port1Up;
    public Button port1Down;

    private int localeIndex;
	private bool isFullscreen;
	private int resolutionMultiplier;
	private bool bloom;
	private bool vignette;
	private bool replays;
    private bool screenShake;
	private bool vibration;
	private bool customPhrases;
	private float effectsVolume;
	private float musicVolume;
    private int lastNetPort;
	private float volumeIncrement = 0.1f;
	private List<KeyboardLayout> keyboardLayouts;
	private CameraControls cameraControls;

	#region MonoBehaviour Functions

	public override void Awake() {

		base.Awake();

		// IndexOf returns -1 when the stored locale is not in supportedLocales, so the next line
		// falls back to 0 and UpdateUI can always index the array.
		localeIndex = System.Array.IndexOf(LocaleManager.shared.supportedLocales, PreferencesManager.GetString(PreferencesManager.locale));
		localeIndex = localeIndex < 0 ? 0 : localeIndex;
		isFullscreen = PreferencesManager.GetBool(PreferencesManager.fullscreen);
		resolutionMultiplier = PreferencesManager.GetInt(PreferencesManager.resScale);
		bloom = PreferencesManager.GetBool(PreferencesManager.bloom);
		vignette = PreferencesManager.GetBool(PreferencesManager.vignette);
		replays = PreferencesManager.GetBool(PreferencesManager.replays);
		screenShake = PreferencesManager.GetBool(PreferencesManager.screenShake);
		vibration = PreferencesManager.GetBool(PreferencesManager.vibration);
		customPhrases = PreferencesManager.GetBool(PreferencesManager.customPhrases);
		effectsVolume = PreferencesManager.GetFloat(PreferencesManager.effectsVolume);
		musicVolume = PreferencesManager.GetFloat(PreferencesManager.musicVolume);
        // Passing true also collects layouts under inactive objects, so the list is complete even
        // while the panel is hidden.
        keyboardLayouts = keyboardLayoutsPanel.gameObject.GetComponentsInChildren<KeyboardLayout>(true).ToList();

		ControllerManager.shared.Reset();

        networkPortLabel.text = string.Format("{0}\n( {1} - {2} )", LocaleManager.Value("ui","networkPort"), Constants.MIN_PORT, Constants.MAX_PORT);

		// Options hidden here keep the values loaded above, and Back still writes those values.
		localeOption.gameObject.SetActive(LocaleManager.shared.supportedLocales.Length > 1);
		customPhrasesOption.gameObject.SetActive(!Application.isConsolePlatform);
		fullscreenOption.gameObject.SetActive(!Application.isConsolePlatform);
		resolutionOption.gameObject.SetActive(!Application.isConsolePlatform);
        keyboardLayoutsButton.gameObject.SetActive(!Application.isConsolePlatform);
        networkSettingsButton.gameObject.SetActive(!Application.isConsolePlatform && Constants.FEATURES[Features.NETSETTINGS]);

        cameraControls = Camera.main.GetComponent<CameraControls>();
	}

	void Start() {

		// Set AutoFocus in FirstOptionSelected.
		for (var i = 0; i < firstOptionSelected.Length; i++) {
			// Uses the first candidate that is still active, because Awake may have deactivated
			// some of them. It sets skipFirstSelectedAudio on that item before selecting it.
			if (firstOptionSelected[i].activeSelf) {
				firstOptionSelected[i].GetComponent<OptionItem>().skipFirstSelectedAudio = true;
				EventSystem.current.SetSelectedGameObject(firstOptionSelected[i]);
				break;
			}
		}
	}

	void Update() {

		// Update UI objects.
		UpdateUI();

		// Handle input.
		HandleInput();
	}

	#endregion

	#region Private Functions

	void HandleInput() {

		// A Cancel press goes first to the keyboard panel, then to the network panel, and only
		// reaches the main menu when neither panel is open.
		if (ControllerManager.shared.WasReleasedByAnyone("Cancel")) {
            if (keyboardLayoutsPanel.gameObject.activeSelf) {
                // While any layout is in the middle of a remap, Cancel is ignored so the press
                // does not close the panel.
                if (!IsRemappingKeys()) {
                    CancelKeyboardLayouts();
                }
            }
            else if (networkSettingsPanel.gameObject.activeSelf)
            {
                CancelNetworkSettings();
            }
            else
            {
                // The canvas is non-interactable after Back has started, which stops a second
                // Cancel from running Back again.
                if (!menuCanvas.interactable)
                {
                    return;
                }
                Back();
            }
		}
	}

	void UpdateUI() {

		// Every frame the labels are rebuilt from the fields, so the button handlers only need to
		// change the fields.
		localeOption.SetValue(LocaleManager.shared.supportedLocales[localeIndex]);
		fullscreenOption.SetIconValue(isFullscreen);
		// A multiplier of 2 shows "2x". A value of 0 or less shows the localized "free" text in
		// upper case.
		resolutionOption.SetValue(resolutionMultiplier > 0 ? resolutionMultiplier + "x" : LocaleManager.Value("ui", "free").ToUpper());
		bloomOption.SetIconValue(bloom);
		vignetteOption.SetIconValue(vignette);
		replaysOption.SetIconValue(replays);
		screenShakeOption.SetIconValue(screenShake);
		vibrationOption.SetIconValue(vibration);
		customPhrasesOption.SetIconValue(customPhrases);
		effectsVolumeOption.SetValue(effectsVolume.ToIntPercentage() + "%");
		musicVolumeOption.SetValue(musicVolume.ToIntPercentage() + "%");

		localeOption.SetCanDecrement(localeIndex > 0);
		localeOption.SetCanIncrement(localeIndex < LocaleManager.shared.supportedLocales.Length - 1);
		// The resolution cannot be edited while fullscreen is on.
		resolutionOption.SetEditable(!isFullscreen);
		// Uses the same bounds as the clamp in ResolutionMultiplierIncrement, with x as the
		// minimum and y as the maximum.
		resolutionOption.SetCanDecrement(resolutionMultiplier > (int)Constants.RESOLUTION_MULTIPLIER_RANGE.x);
		resolutionOption.SetCanIncrement(resolutionMultiplier < (int)Constants.RESOLUTION_MULTIPLIER_RANGE.y);
		effectsVolumeOption.SetCanDecrement(effectsVolume > 0.0f);
		effectsVolumeOption.SetCanIncrement(effectsVolume < 1.0f);
		musicVolumeOption.SetCanDecrement(musicVolume > 0.0f);
		musicVolumeOption.SetCanIncrement(musicVolume < 1.0f);

		tooltipLabel.text = string.Empty;
		// The tooltip follows the current selection and stays blank when nothing is selected or
		// the selected object has no Tooltip.
		Tooltip tooltip = EventSystem.current.currentSelectedGameObject != null ? EventSystem.current.currentSelectedGameObject.GetComponent<Tooltip>() : null;
		if (tooltip != null) {
			tooltipLabel.text = LocaleManager.Value("tooltips", tooltip.localeID);
		}
	}

	#endregion

	#region Public Functions

	public void Back() {

		// Disabled first, so HandleInput will not call Back again while the scene change is
		// pending.
		menuCanvas.interactable = false;

		// Every value is set with false and then written with the single Save call below. The
		// locale is not written here.
		PreferencesManager.SetBool(PreferencesManager.fullscreen, isFullscreen, false);
		PreferencesManager.SetInt(PreferencesManager.resScale, resolutionMultiplier, false);
		PreferencesManager.SetBool(PreferencesManager.bloom, bloom, false);
		PreferencesManager.SetBool(PreferencesManager.vignette, vignette, false);
		PreferencesManager.SetBool(PreferencesManager.replays, replays, false);
		PreferencesManager.SetBool(PreferencesManager.screenShake, screenShake, false);
		PreferencesManager.SetBool(PreferencesManager.vibration, vibration, false);
		PreferencesManager.SetBool(PreferencesManager.customPhrases, customPhrases, false);
		PreferencesManager.SetFloat(PreferencesManager.effectsVolume, effectsVolume, false);
		PreferencesManager.SetFloat(PreferencesManager.musicVolume, musicVolume, false);
		PreferencesManager.Save();

		// Runs after the save, before the scene switches to TitleScene.
		AspectRatioManager.UpdateScreenResolution();
		LocaleManager.shared.LoadInsults();
		SetNextScene("TitleScene");
	}

	public void ToggleFullscreen() {
		isFullscreen = !isFullscreen;
	}

	public void ToggleReplays() {
		replays = !replays;
	}

	public void ToggleScreenShake() {
		screenShake = !screenShake;
	}

	public void ToggleVibration() {
		vibration = !vibration;
		// Unlike the other toggles, vibration is written to preferences at once, without Save.
		// Switching it on gives Player 1 a medium vibration as feedback.
		PreferencesManager.SetBool(PreferencesManager.vibration, vibration, false);
		if (vibration) {
			ControllerManager.ControllerVibrateMedium(ControllerManager.shared.PlayerForIndex(PlayerIndex.Player1));
		}
	}

	public void ToggleCustomPhrases() {
		customPhrases = !customPhrases;
	}

	public void ToggleBloom() {
		bloom = !bloom;
		// Previews the change on the main camera if that camera has CameraControls. Otherwise only
		// the field changes.
		if (cameraControls != null) {
			cameraControls.SetBloomOn(bloom);
		}
	}

	public void ToggleVignette() {
		vignette = !vignette;
		if (cameraControls != null) {
			cameraControls.SetVignetteOn(vignette);
		}
	}

	public void ResolutionMultiplierUp() {
		ResolutionMultiplierIncrement(1);
	}

	public void ResolutionMultiplierDown() {
		ResolutionMultiplierIncrement(-1);
	}

	/// <summary>
	/// Ignored outside play mode. At the maximum y, Up adds 1 and the clamp sets the value back to
	/// y.
	/// </summary>
	void ResolutionMultiplierIncrement(int increment = 0) {

		if (!Application.isPlaying) {
			return;
		}

		resolutionMultiplier += increment;
		resolutionMultiplier = Mathf.Clamp(resolutionMultiplier, (int)Constants.RESOLUTION_MULTIPLIER_RANGE.x, (int)Constants.RESOLUTION_MULTIPLIER_RANGE.y);
	}

	public void LocaleIncrement(int increment = 0) {

		localeIndex += increment;
		// The new index is passed through Wrap with bounds 0 and Length-1. The locale is then
		// applied immediately rather than in Back.
		localeIndex = localeIndex.Wrap(0, LocaleManager.shared.supportedLocales.Length - 1);
		LocaleManager.shared.SetLocale(LocaleManager.shared.supportedLocales[localeIndex]);
	}

	public void EffectsVolumeUp() {
		EffectsVolumeIncrement(volumeIncrement);
	}

	public void EffectsVolumeDown() {
		EffectsVolumeIncrement(-volumeIncrement);
	}

	/// <summary>
	/// For example, 0.95 + 0.1 = 1.05, which clamps to 1.0. The new volume is sent to AudioManager
	/// immediately so the change can be heard.
	/// </summary>
	void EffectsVolumeIncrement(float increment = 0.0f) {

		if (!Application.isPlaying) {
			return;
		}

		effectsVolume += increment;
		effectsVolume = Mathf.Clamp(effectsVolume, 0.0f, 1.0f);

		if (AudioManager.shared != null) {
			AudioManager.shared.SetVolume(effectsVolume);
		}
	}

	public void MusicVolumeUp() {
		MusicVolumeIncrement(volumeIncrement);
	}

	public void MusicVolumeDown() {
		MusicVolumeIncrement(-volumeIncrement);
	}

	/// <summary>
	/// Works the same as EffectsVolumeIncrement but applies the volume to MusicManager.
	/// </summary>
	void MusicVolumeIncrement(float increment = 0.0f) {

		if (!Application.isPlaying) {
			return;
		}

		musicVolume += increment;
		musicVolume = Mathf.Clamp(musicVolume, 0.0f, 1.0f);

		if (MusicManager.shared != null) {
			MusicManager.shared.SetVolume(musicVolume);
		}
	}

	public void ShowKeyboardLayouts(bool show) {

		// The panel is activated only when showing. On hide, this method does not deactivate it.
		if (show) {
			keyboardLayoutsPanel.gameObject.SetActive(true);
		}

		keyboardLayoutsPanel.SetFocused(show);
        menuPanel.SetFocused(!show);
		menuCanvas.interactable = !show;

		// Showing selects the panel's first item. Hiding gives selection back to the button that
		// opened the panel.
		EventSystem.current.SetSelectedGameObject(show ? keyboardLayoutsFirstSelected : keyboardLayoutsButton.gameObject);
		keyboardLayoutsPanel.GetComponent<Transitioner>().Transition(show);
	}

	public void RestoreDefaultKeyboardLayouts() {
		// Resets every layout and then saves them all with one call.
		for (var i = 0; i < keyboardLayouts.Count; i++) {
			keyboardLayouts[i].RestoreDefaults();
		}
		SaveKeyboardLayouts();
	}

	public void SaveKeyboardLayouts() {
		ControllerManager.SaveAllKeyboardLayouts();
	}

	bool IsRemappingKeys() {
		// True while at least one layout is not Idle.
		return keyboardLayouts.Where(k => k.state != KeyboardLayoutState.Idle).Count() > 0;
	}

	public void CancelKeyboardLayouts() {

		// Reset changed input.
		ControllerManager.shared.Reset();

		// Re-init UI to revert name change.
		for (var i = 0; i < keyboardLayouts.Count; i++) {
			keyboardLayouts[i].UpdateUI();
		}

		// Hide panel.
		ShowKeyboardLayouts(false);
	}

    void PopulateNetworkPort()
    {
        int port = PreferencesManager.GetInt(PreferencesManager.netPort);
        // D5 pads the port to five digits, so 7777 becomes "07777", one character per label.
        char[] digits = port.ToString("D5").ToCharArray();
        portLabel10000.text = digits[0].ToString();
        portLabel1000.text = digits[1].ToString();
        portLabel100.text = digits[2].ToString();
        portLabel10.text = digits[3].ToString();
        portLabel1.text = digits[4].ToString();
    }

    /// <summary>
    /// portInfo has the form "digitIndex:sign". For example, with port 7777, "3:+" takes the tens
    /// digit 7 of "07777", makes it 8, and gives 7787. The new port is stored at once without Save.
    /// </summary>
    public void UpdatePortNumber(string portInfo)
    {
        int port = PreferencesManager.GetInt(PreferencesManager.netPort);
        char[] digits = port.ToString("D5").ToCharArray();

        int toUpdate = int.Parse(portInfo.Split(':')[0]);
        int newNum = int.Parse(digits[toUpdate].ToString());

        bool isPlus = portInfo.Split(':')[1] == "+";

        // There is no carry between digits: a 9 cannot go up and a 0 cannot go down, so the press
        // does nothing.
        if ((!isPlus && newNum == 0) || (isPlus && newNum >= 9))
        {
            return;
        }

        newNum = isPlus ? newNum + 1 : newNum - 1;

        digits[toUpdate] = char.Parse(newNum.ToString());

        port = int.Parse(new string(digits));

        // A result outside MIN_PORT..MAX_PORT is discarded and the stored port stays as it was.
        if (port < Constants.MIN_PORT || port > Constants.MAX_PORT)
        {
            return;
        }

        PreferencesManager.SetInt(PreferencesManager.netPort, port, false);
        PopulateNetworkPort();
    }

    public void ShowNetworkSettings(bool show)
    {
        if (show)
        {
            networkSettingsPanel.gameObject.SetActive(true);
            // Remembered so CancelNetworkSettings can undo digit changes, which are written to
            // preferences as they are made.
            lastNetPort = PreferencesManager.GetInt(PreferencesManager.netPort);
            PopulateNetworkPort();
        }

        networkSettingsPanel.SetFocused(show);
        menuPanel.SetFocused(!show);
        menuCanvas.interactable = !show;

        EventSystem.current.SetSelectedGameObject(show ? networkSettingsFirstSelected : networkSettingsButton.gameObject);
        networkSettingsPanel.GetComponent<Transitioner>().Transition(show);
    }

    public void RestoreDefaultNetworkSettings()
    {
        // Resets the port, saves it straight away, and refreshes the digit labels.
        PreferencesManager.RestoreDefault(PreferencesManager.netPort);
        PreferencesManager.Save();
        PopulateNetworkPort();
    }

    public void CancelNetworkSettings()
    {
        // Puts back the port read when the panel opened and saves it before hiding the panel.
        PreferencesManager.SetInt(PreferencesManager.netPort, lastNetPort, false);
        PreferencesManager.Save();
        ShowNetworkSettings(false);
    }

    #endregion
}
