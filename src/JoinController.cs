/*
 * Runs the join-a-match menu as a small state machine (MainMenu, JoinPrivate, JoinPublic, JoinIP,
 * JoinLAN), where entering a join state slides in its panel and returning to MainMenu slides
 * active panels out. Each frame, UpdateUI rebuilds labels, spinners and interactability from
 * state, isLoading, joinCode, ipAddress and NetManager, and HandleInput then reads Cancel and
 * keyboard digits. Submit methods set isLoading and hand the request to NetManager. Results come
 * back through EventManager notifications registered in Awake; these clear isLoading and reapply
 * the state, or load the player setup scene after a passed connection check. Match lists are
 * rebuilt by a coroutine that replaces all buttons, adding them one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

public class JoinController : MenuController
{
    [Header("Main")]
    public EventSystem eventSystem;
    public ContainerPanel menuPanel;
    public CanvasGroup menuCanvas;
    public Text statusLabel;
    public Image spinner;
    /// <summary>
    /// Every panel checked by IsTransitioning and slid out on return to MainMenu; each one needs a
    /// Transitioner component.
    /// </summary>
    public ContainerPanel[] allPanels;
    public GameObject versionWarning;

    [Header("Private Matches")]
    public ContainerPanel privatePanel;
    public Text joinCodeLabel;
    public Text joinCodeInstructions;
    public Button joinPrivateSubmitButton;
    public AudioEvent digitEntryEvent;
    public CanvasGroup privatePanelCanvasGroup;

    [Header("Public Matches")]
    public ContainerPanel publicPanel;
    public GameObject publicSpinner;
    public OptionItem localPlayersOption;
    public OptionItem gameModeOption;
    public CanvasGroup publicPanelCanvasGroup;
    public Text matchmakingNoteText;

    [Header("IP Matches")]
    public ContainerPanel ipPanel;
    public CanvasGroup ipPanelCanvasGroup;
    public Text ipLabel;
    public Text ipInstructionsLabel;
    public Button joinIPSubmitButton;

    [Header("LAN Matches")]
    public ContainerPanel lanPanel;
    public CanvasGroup lanPanelCanvasGroup;
    public GameObject lanList;
    public Button refreshLANButton;
    public GameObject lanSpinner;

    [Header("Common Match Lists")]
    public MatchListButton listButton;
    public AudioEvent listButtonAppearEvent;

    /// <summary>
    /// Current UI state; only SetState writes it.
    /// </summary>
    private JoinUIState state;
    private int matchesPage;
    /// <summary>
    /// -1 means any game mode; otherwise an index into DataManager.shared.gameModes, kept within
    /// -1..Count-1 by the option flags set in UpdateUI.
    /// </summary>
    private int selectedGameMode = -1;
    /// <summary>
    /// True while a network request is in flight: it disables panel input, shows spinners, and
    /// makes Cancel abort the request instead of changing state.
    /// </summary>
    private bool isLoading;
    /// <summary>
    /// Button restored as the selection whenever the state returns to MainMenu.
    /// </summary>
    private GameObject lastSelectedMenuButton;
    /// <summary>
    /// Cached 0.05 second yield used between match list buttons, so the list does not allocate a
    /// new wait per button.
    /// </summary>
    private WaitForSeconds listBeatWait;

    /// <summary>
    /// Page size passed to ListMatches and used to number public match buttons across pages.
    /// </summary>
    public int resultsPerPage = 10;

    /// <summary>
    /// Holds digits only, capped at NetManager.joinCodeLength by AddJoinCodeCharacter.
    /// </summary>
    private string joinCode = string.Empty;
    /// <summary>
    /// Free text with no length cap; only NetManager.ValidIPAddress decides whether it can be
    /// submitted.
    /// </summary>
    private string ipAddress = string.Empty;

    public override void Awake()
    {
        base.Awake();

        // Network and list notifications that drive this controller; NetMatchListSelectedEvent and
        // NetClientConnectedEvent have empty handlers.
        EventManager.shared.StartListening(this, Notifications.NetMatchListClickedEvent, NetMatchListClickedEvent);
        EventManager.shared.StartListening(this, Notifications.NetMatchListSelectedEvent, NetMatchListSelectedEvent);
        EventManager.shared.StartListening(this, Notifications.NetClientConnectedEvent, NetClientConnectedEvent);
        EventManager.shared.StartListening(this, Notifications.NetClientDisconnectedEvent, NetClientDisconnectedEvent);
        EventManager.shared.StartListening(this, Notifications.NetClientErrorEvent, NetClientErrorEvent);
        EventManager.shared.StartListening(this, Notifications.NetConnectionCheckEvent, NetConnectionCheckEvent);
        EventManager.shared.StartListening(this, Notifications.NetReceivedLANBroadcastEvent, NetReceivedLANBroadcastEvent);
        EventManager.shared.StartListening(this, Notifications.NetStoppedLANBroadcastListeningEvent, NetStoppedLANBroadcastListeningEvent);
    }

    private void Start()
    {
        listBeatWait = new WaitForSeconds(0.05f);
        joinCode = string.Empty;
        // Restores the address that SubmitIP last saved, so the IP panel opens prefilled.
        ipAddress = PreferencesManager.GetString(PreferencesManager.lastIP);
        SelectFirstMenuButton();

        SetState(JoinUIState.MainMenu);
    }

    private void Update()
    {
        // UI is refreshed before input is read, so edits made by HandleInput appear on the next
        // frame unless a SetState call refreshes sooner.
        UpdateUI();
        HandleInput();
    }

    private void HandleInput()
    {
        // While loading, only Cancel is handled, and only in the IP, private and public states;
        // digit entry and state changes are blocked.
        if(isLoading)
        {
            // Need a way to cancel during loading, so there's an escape hatch during long transitions
            if (ControllerManager.shared.WasPressedByAnyone("Cancel")) {
                switch (state)
                {
                    case JoinUIState.JoinIP:
                        NetManager.shared.CancelJoinIPMatch();
                        // isLoading must be cleared before SetState, or the IP selection helper
                        // would return null and nothing would be focused.
                        isLoading = false;
                        // Reapplying the same state plays no panel transition; it just refreshes
                        // the UI and reselects the panel's object.
                        SetState(state);
                        break;
                    case JoinUIState.JoinPrivate:
                    case JoinUIState.JoinPublic:
                        NetManager.shared.CancelJoinMatch();
                        isLoading = false;
                        SetState(state);
                        break;
                }
            }
            return;
        }

        // Handle escape way out of different UI states
        if (ControllerManager.shared.WasPressedByAnyone("Cancel")) {
            switch (state)
            {
                case JoinUIState.MainMenu:
                    // back out the whole menu stack
                    isLoading = true;
                    Back();
                    break;
                case JoinUIState.JoinPrivate:
                case JoinUIState.JoinPublic:
                case JoinUIState.JoinLAN:
                case JoinUIState.JoinIP:
                    // back out to the main menu
                    SetState(JoinUIState.MainMenu);
                    break;
            }
        }

        // Private matches, handle number inputs from keyboard
        if (state == JoinUIState.JoinPrivate)
        {
            // Each digit is accepted from the keypad or top row; several keys in one frame are
            // appended in ascending order.
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad0) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha0)) {
                AddJoinCodeCharacter("0");
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad1) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha1)) {
                AddJoinCodeCharacter("1");
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad2) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha2)) {
                AddJoinCodeCharacter("2");
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad3) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha3)) {
                AddJoinCodeCharacter("3");
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad4) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha4)) {
                AddJoinCodeCharacter("4");
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad5) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha5)) {
                AddJoinCodeCharacter("5");
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad6) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha6)) {
                AddJoinCodeCharacter("6");
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad7) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha7)) {
                AddJoinCodeCharacter("7");
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad8) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha8)) {
                AddJoinCodeCharacter("8");
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad9) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha9)) {
                AddJoinCodeCharacter("9");
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Backspace)) {
                RemoveJoinCodeCharacter();
            }
        }

        // IP matches, handle number and period inputs from keyboard
        if (state == JoinUIState.JoinIP) {
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad0) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha0)) {
                // Passing true re-enables and refocuses the submit button as soon as the text
                // becomes a valid address.
                AddIPCharacter("0", true);
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad1) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha1)) {
                AddIPCharacter("1", true);
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad2) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha2)) {
                AddIPCharacter("2", true);
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad3) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha3)) {
                AddIPCharacter("3", true);
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad4) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha4)) {
                AddIPCharacter("4", true);
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad5) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha5)) {
                AddIPCharacter("5", true);
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad6) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha6)) {
                AddIPCharacter("6", true);
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad7) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha7)) {
                AddIPCharacter("7", true);
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad8) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha8)) {
                AddIPCharacter("8", true);
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Keypad9) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Alpha9)) {
                AddIPCharacter("9", true);
            }
            if(ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Period) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.KeypadPeriod)) {
                AddIPCharacter(".", true);
            }
            if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Backspace)) {
                RemoveIPCharacter();
            }
        }
    }

    #region UI State Machine

    private void SelectLastUsedMenuButton()
    {
        EventSystem.current.SetSelectedGameObject(lastSelectedMenuButton);
    }

    private void SelectFirstMenuButton()
    {
        // Currently only used for initial load at game state
        Button[] buttons = menuPanel.GetComponentsInChildren<Button>();
        // Picks the first active Button under the menu panel, mutes its selection sound and
        // remembers it; each button is expected to carry a MenuButton component.
        for (int i = 0; i < buttons.Length; i++)
        {
            if(buttons[i].gameObject.activeSelf){
                buttons[i].GetComponent<MenuButton>().skipFirstSelectedAudio = true;
                EventSystem.current.SetSelectedGameObject(buttons[i].gameObject);
                lastSelectedMenuButton = buttons[i].gameObject;
                break;
            }
        }
    }

    /// <summary>
    /// Records the object that SelectLastUsedMenuButton will restore on the next return to
    /// MainMenu.
    /// </summary>
    public void SetMenuButton(GameObject selectedMenuButton)
    {
        lastSelectedMenuButton = selectedMenuButton;
    }

    /// <summary>
    /// True while any panel's Transitioner is still animating.
    /// </summary>
    private bool IsTransitioning()
    {
        for(int i = 0; i < allPanels.Length; i++)
        {
            if (allPanels[i].GetComponent<Transitioner>().IsTransitioning())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The whole call is dropped while a panel is animating, including reapplies from network
    /// callbacks that arrive mid-animation. changedState decides whether panels transition;
    /// reapplying the same state only refreshes selection. Example: Cancel in JoinIP with no
    /// animation running slides the IP panel out, reselects the last menu button and resets
    /// NetManager status to None.
    /// </summary>
    private void SetState(JoinUIState newState)
    {
        if (IsTransitioning())
        {
            return;
        }

        bool changedState = state != newState;
        state = newState;

        // Always exit LAN discovery when changing any game state
        NetManager.shared.discovery.StopDiscovery();

        // Refreshing here makes focus and interactability match the new state before the selection
        // below is set; the second call reflects the selection and transitions.
        UpdateUI();

        switch (state)
        {
            case JoinUIState.MainMenu:
                if (changedState)
                {
                    for (int i = 0; i < allPanels.Length; i++)
                    {
                        // Only active panels are told to transition out.
                        if (allPanels[i].gameObject.activeSelf)
                        {
                            allPanels[i].GetComponent<Transitioner>().Transition(false);
                        }
                    }
                }
                SelectLastUsedMenuButton();
                NetManager.shared.SetStatus(NetManagerStatus.None);
                break;
            case JoinUIState.JoinPrivate:
                if (changedState)
                {
                    privatePanel.GetComponent<Transitioner>().Transition(true);
                }
                EventSystem.current.SetSelectedGameObject(SelectedObjectForPrivateMatch());
                break;
            case JoinUIState.JoinPublic:
                if (changedState)
                {
                    publicPanel.GetComponent<Transitioner>().Transition(true);
                }
                EventSystem.current.SetSelectedGameObject(publicPanel.firstSelected);
                break;
            case JoinUIState.JoinIP:
                if (changedState)
                {
                    ipPanel.GetComponent<Transitioner>().Transition(true);
                }
                EventSystem.current.SetSelectedGameObject(SelectedObjectForIPMatch());
                break;
            case JoinUIState.JoinLAN:
                if (changedState)
                {
                    lanPanel.GetComponent<Transitioner>().Transition(true);
                }
                EventSystem.current.SetSelectedGameObject(lanPanel.firstSelected);
                break;
        }

        UpdateUI();
    }

    /// <summary>
    /// Recomputes every label and flag from scratch on each call. Local players are bounded to 1..3
    /// through the option's increment and decrement flags; game mode is bounded to -1..Count-1,
    /// with -1 shown as the localized any.
    /// </summary>
    private void UpdateUI()
    {
        versionWarning.SetActive(
            Version.UpdateAvailable() &&
            state == JoinUIState.MainMenu);

        menuPanel.SetFocused(state == JoinUIState.MainMenu);
        menuPanel.SetInteractable(state == JoinUIState.MainMenu);

        spinner.gameObject.SetActive(isLoading);

        statusLabel.text = NetManager.shared.StatusString();

        privatePanel.SetFocused(state == JoinUIState.JoinPrivate);
        joinCodeLabel.text = NetManager.shared.FormatJoinCode(joinCode);
        // Submit needs a full-length code and no request in flight.
        joinPrivateSubmitButton.interactable = !isLoading && (joinCode.Length == NetManager.joinCodeLength);
        privatePanelCanvasGroup.interactable = !isLoading;


        ipPanel.SetFocused(state == JoinUIState.JoinIP);
        ipLabel.text = ipAddress;
        // The localized instruction text receives the direct connect port as its first format
        // argument.
        ipInstructionsLabel.text = string.Format(LocaleManager.Value("ui", "joinIPInstructions"), NetManager.shared.directPort);
        joinIPSubmitButton.interactable = !isLoading && NetManager.shared.ValidIPAddress(ipAddress);
        ipPanelCanvasGroup.interactable = !isLoading;

        lanPanel.SetFocused(state == JoinUIState.JoinLAN);
        lanPanelCanvasGroup.interactable = !isLoading;
        refreshLANButton.interactable = !isLoading;
        lanSpinner.SetActive(isLoading);

        publicPanel.SetFocused(state == JoinUIState.JoinPublic);
        publicSpinner.SetActive(isLoading);
        publicPanelCanvasGroup.interactable = !isLoading;

        localPlayersOption.SetValue(NetManager.shared.localSlots.ToString());
        localPlayersOption.SetCanDecrement(NetManager.shared.localSlots > 1);
        localPlayersOption.SetCanIncrement(NetManager.shared.localSlots < 3);

        gameModeOption.SetCanDecrement(selectedGameMode > -1);
        gameModeOption.SetCanIncrement(selectedGameMode < DataManager.shared.gameModes.Count() - 1);

        gameModeOption.SetValue(selectedGameMode < 0 ? LocaleManager.Value("ui", "any") : DataManager.shared.gameModes[selectedGameMode].Title(false));

        matchmakingNoteText.text = Tools.FormatText(CloudDataManager.shared.GetCloudDataForType(CloudDataType.MatchmakingNote));
    }

    #endregion

    #region Main Panel Callbacks

    public void Back()
    {
        // Disabling the EventSystem stops any further UI clicks or selection while the title scene
        // loads.
        EventSystem.current.enabled = false;
        SetNextScene("TitleScene", false);
    }

    #endregion

    #region Private Panel Callbacks

    private GameObject SelectedObjectForPrivateMatch()
    {
        // Null while loading, so nothing stays selected during a join; otherwise the submit button
        // once the code is complete, else the panel's first selectable.
        if (isLoading)
        {
            return null;
        }

        return joinCode.Length == NetManager.joinCodeLength ? joinPrivateSubmitButton.gameObject : privatePanel.firstSelected;
    }

    public void JoinPrivateMatch()
    {
        SetState(JoinUIState.JoinPrivate);
    }

    /// <summary>
    /// Digits past the cap are dropped without sound. Example with a cap of 6: the sixth digit
    /// enables and focuses submit; a seventh is ignored but submit is focused again.
    /// </summary>
    public void AddJoinCodeCharacter(string character)
    {
        if (joinCode.Length < NetManager.joinCodeLength)
        {
            joinCode = joinCode + character;
            AudioManager.Play(digitEntryEvent);
        }

        if (joinCode.Length == NetManager.joinCodeLength)
        {
            joinPrivateSubmitButton.interactable = true;
            EventSystem.current.SetSelectedGameObject(joinPrivateSubmitButton.gameObject);
        }
    }

    public void RemoveJoinCodeCharacter()
    {
        // Backspace on an empty code does nothing; UpdateUI disables submit once the length drops
        // below the cap.
        if (joinCode.Length > 0)
        {
            joinCode = joinCode.Remove(joinCode.Length - 1);
            AudioManager.Play(digitEntryEvent);
        }
    }

    public void SubmitJoinCode()
    {
        // isLoading is set before selection so SelectedObjectForPrivateMatch returns null; -1 as
        // the game mode argument sits beside the join code.
        isLoading = true;
        NetManager.shared.JoinMatch(joinCode, -1);
        EventSystem.current.SetSelectedGameObject(SelectedObjectForPrivateMatch());
        SetState(JoinUIState.JoinPrivate);
    }

    #endregion

    #region IP Panel Callbacks

    private GameObject SelectedObjectForIPMatch()
    {
        if (isLoading)
        {
            return null;
        }

        // Focus goes to submit only when the current text is a valid address.
        if (NetManager.shared.ValidIPAddress(ipAddress))
        {
            return joinIPSubmitButton.gameObject;
        }
        else
        {
            return ipPanel.firstSelected;
        }
    }

    public void JoinIPMatch()
    {
        SetState(JoinUIState.JoinIP);
    }

    /// <summary>
    /// The button path does not move selection, so focus stays on the on-screen key that was
    /// pressed.
    /// </summary>
    public void AddIPCharacter(string character)
    {
        AddIPCharacter(character, false);
    }

    public void AddIPCharacter(string character, bool resetSelected)
    {
        // No length or character check here; validity only gates the submit button.
        ipAddress = ipAddress + character;
        AudioManager.Play(digitEntryEvent);

        if(resetSelected) {
            joinIPSubmitButton.interactable = NetManager.shared.ValidIPAddress(ipAddress);
            EventSystem.current.SetSelectedGameObject(SelectedObjectForIPMatch());
        }
    }

    public void RemoveIPCharacter()
    {
        if (ipAddress.Length > 0)
        {
            ipAddress = ipAddress.Remove(ipAddress.Length - 1);
            AudioManager.Play(digitEntryEvent);
        }
    }

    public void SubmitIP()
    {
        isLoading = true;

        // Saved before joining, so the address is restored by Start even if the join later fails.
        PreferencesManager.SetString(PreferencesManager.lastIP, ipAddress, true);

        NetManager.shared.JoinIPMatch(ipAddress);
        EventSystem.current.SetSelectedGameObject(SelectedObjectForIPMatch());
        SetState(JoinUIState.JoinIP);
    }

    #endregion

    #region LAN Panel Callbacks

    public void JoinLANMatch()
    {
        // SetState comes first because it stops discovery; the list is then redrawn from
        // discovery's current data before a new search with a 3.0 argument begins.
        SetState(JoinUIState.JoinLAN);
        isLoading = true;
        NetReceivedLANBroadcastEvent(null);
        NetManager.shared.DiscoverLANMatches(3.0f);
    }

    private void NetReceivedLANBroadcastEvent(Hashtable data)
    {
        // Each broadcast restarts the list rebuild from scratch; StopAllCoroutines halts any
        // rebuild still running on this component. selectFirst is false so focus is not pulled
        // away while results keep arriving.
        StopAllCoroutines();
        StartCoroutine(RefreshMatchListCoroutine(lanList, isLAN: true, selectFirst: false));
    }

    private void NetStoppedLANBroadcastListeningEvent(Hashtable data)
    {
        // Once listening ends, the final rebuild focuses the first match; with no matches,
        // reapplying JoinLAN moves focus to the panel's first selectable.
        StopAllCoroutines();
        StartCoroutine(RefreshMatchListCoroutine(lanList, isLAN: true));

        if (NetManager.shared.discovery.MatchCount() == 0)
        {
            SetState(JoinUIState.JoinLAN);
        }

        isLoading = false;
    }

    #endregion

    #region Public Panel Callbacks

    public void JoinPublicMatch()
    {
        SetState(JoinUIState.JoinPublic);
    }

    public void SubmitPublic()
    {
        isLoading = true;
        // An empty join code with the chosen mode, where -1 means any.
        NetManager.shared.JoinMatch(string.Empty, selectedGameMode);
        EventSystem.current.SetSelectedGameObject(publicPanel.firstSelected);
        SetState(JoinUIState.JoinPublic);
    }

    #endregion

    #region Settings Callbacks

    public void IncrementLocalPlayers()
    {
        // Guarded by the flags UpdateUI computes, so localSlots stays within 1..3.
        if(!localPlayersOption.canIncrement)
        {
            return;
        }

        NetManager.shared.localSlots++;
    }

    public void DecrementLocalPlayers()
    {
        if (!localPlayersOption.canDecrement)
        {
            return;
        }

        NetManager.shared.localSlots--;
    }

    public void IncrementGameMode()
    {
        // Same guard keeps selectedGameMode within -1..Count-1.
        if (!gameModeOption.canIncrement)
        {
            return;
        }

        selectedGameMode++;
    }

    public void DecrementGameMode()
    {
        if (!gameModeOption.canDecrement)
        {
            return;
        }

        selectedGameMode--;
    }

    #endregion

    /// <summary>
    /// Destroy only removes objects at the end of the frame, so DetachChildren pulls the old
    /// buttons out of the list at once and the new ones are not mixed with them.
    /// </summary>
    private IEnumerator RefreshMatchListCoroutine(GameObject list, bool isLAN = false, bool selectFirst = true)
    {
        // delete old match buttons
        for (int i = list.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(list.transform.GetChild(i).gameObject);
        }

        // detach old match buttons
        list.transform.DetachChildren();

        // The public path loads the requested page first and shows the loading state while
        // waiting.
        if (!isLAN)
        {
            isLoading = true;
            yield return NetManager.shared.ListMatches(matchesPage, resultsPerPage);
            SetState(JoinUIState.JoinPublic);
        }

        // Waits one frame, so old buttons are gone before new ones appear.
        yield return null;

        int totalCount = isLAN ? NetManager.shared.discovery.MatchCount() : NetManager.shared.matches.Count;

        for (int i = 0; i < totalCount; i++)
        {
            MatchListButton button = Instantiate(listButton);

            MatchInfoSnapshot match = isLAN ? null : NetManager.shared.matches[i];

            if (isLAN)
            {
                // LAN buttons are numbered from zero by their discovery index.
                button.Initialize(i, i, null, NetManager.shared.discovery.DataForIndex(i));
            }
            else
            {
                // Public numbers continue across pages: page 2 with 10 per page gives the first
                // button number 21. The first argument, i, is the index JoinListMatch later uses.
                button.Initialize(i, (matchesPage * resultsPerPage) + (i + 1), match, NetManager.shared.UnpackedMatchName(match.name));
            }

            button.transform.SetParent(list.transform);
            // SetParent keeps the world transform, so scale is reset and z forced to 1 inside the
            // list.
            button.transform.localScale = Vector3.one;
            Vector3 position = button.transform.localPosition;
            position.z = 1.0f;
            button.transform.localPosition = position;

            if (i == 0 && selectFirst)
            {
                EventSystem.current.SetSelectedGameObject(button.gameObject);
            }

            AudioManager.Play(listButtonAppearEvent);

            // One button every 0.05 seconds; ten matches take about half a second to appear.
            yield return listBeatWait;
        }

        if (!isLAN)
        {
            SetState(JoinUIState.JoinPublic);
            // Loading clears only after every button has appeared.
            isLoading = false;
        }
    }

    #region Membership Callbacks

    public void NetMatchListClickedEvent(Hashtable data)
    {
        // The payload must hold a MatchListButton under "button"; its listIndex picks the match.
        MatchListButton button = (MatchListButton)data["button"];
        JoinListMatch(button.listIndex);
    }

    public void NetMatchListSelectedEvent(Hashtable data)
    {
    }

    public void JoinListMatch(int matchIndex)
    {
        // Stops any list rebuild so buttons are not replaced during a join; outside the LAN and
        // public states nothing happens.
        StopAllCoroutines();

        if (state == JoinUIState.JoinLAN)
        {
            isLoading = true;
            NetManager.shared.JoinLANMatch(matchIndex);
        }

        if (state == JoinUIState.JoinPublic)
        {
            isLoading = true;
            NetManager.shared.JoinPublicMatch(matchIndex);
        }
    }

    private void NetClientConnectedEvent(Hashtable data)
    {
        
    }

    private void NetConnectionCheckEvent(Hashtable data)
    {
        // Expects a bool under "passed". A failure clears loading and reapplies the state; a pass
        // only advances when status is Connected, otherwise nothing changes.
        bool passed = (bool)data["passed"];

        if (!passed)
        {
            isLoading = false;
            SetState(state);
            return;
        }

        if (passed && NetManager.shared.status == NetManagerStatus.Connected)
        {
            // Marks the client not ready before the scene change to PlayerSetupScene.
            NetManager.shared.Unready();
            SetNextScene("PlayerSetupScene", false);
        }
    }

    private void NetClientDisconnectedEvent(Hashtable data)
    {
        // Reapplying the current state after clearing loading restores focus to a usable control.
        isLoading = false;
        SetState(state);
    }

    private void NetClientErrorEvent(Hashtable data)
    {
        if (data != null)
        {
            // Expects a NetworkConnection and an int error code in the payload; null data is
            // logged separately.
            NetworkConnection networkConnection = (NetworkConnection)data["networkConnection"];
            int error = (int)data["errorCode"];
            DebugManager.LOG_NET("Client error: {0}, {1}", networkConnection, error);
        }
        else
        {
            DebugManager.LOG_NET("Client error: null");
        }

        isLoading = false;
        SetState(state);
    }

    #endregion
}
