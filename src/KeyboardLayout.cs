using DG.Tweening;
using QUAMEBEX;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// This controls a keyboard input layout UI for one player.
public class KeyboardLayout : MonoBehaviour
{
    // The player-colored label at the top.
    public Text playerLabel;

    // Status label that chooses or error messages.
    public Text statusLabel;

    // The flasher used when a key is assigned.
    public Image flasher;

    // The player UI this belongs to.
    public PlayerIndex playerIndex;

    // Cursor to say I'm focused.
    public GameObject focusedIndicator;

    // Curent state.
    public KeyboardLayoutState state;

    // Audio
    public AudioEvent focusedAudio;
    public AudioEvent successAudio;
    public AudioEvent errorAudio;

    // Cached references.
    private List<ControllerInputLabel> inputLabels;
    private KeyCode lastKeyCode;
    private InputActionType actionType;
    private Rewired.Player rewiredPlayer;
    private WaitForSeconds flashSpeedWait;
    public float flashSpeed = 0.15f;

    void Start()
    {
        // Each flash phase waits half of flashSpeed, e.g. 0.15 / 2 = 0.075 s. One status flash
        // cycle has five waits, about 0.375 s.
        this.flashSpeedWait = new WaitForSeconds( this.flashSpeed / 2 );

        // Grab the reference to any ControllerInputLabel objects.
        this.inputLabels = GetComponentsInChildren<ControllerInputLabel>(true).ToList();

        // We need to make all of the prompts know we're on the keyboard layout.
        for ( int i = 0; i < inputLabels.Count; i++ )
        {
            inputLabels[i].SetPlayerIndex( this.playerIndex, false );
        }

        // PlayerIndex.None falls back to Player1's Rewired player, whose keyboard maps
        // RestoreDefaults resets.
        this.rewiredPlayer = this.playerIndex == PlayerIndex.None ? ControllerManager.shared.PlayerForIndex( PlayerIndex.Player1 ) : ControllerManager.shared.PlayerForIndex( this.playerIndex );

        // Disable the focused indicator.
        focusedIndicator.SetActive( false );

        // Ready for input.
        SetState( KeyboardLayoutState.Idle );

        // Every layout hears focus events, so only the one matching the event's playerIndex shows
        // its indicator.
        EventManager.shared.StartListening( this, Notifications.UIElementFocusedEvent, UIElementFocusedEvent, false );

        // Update the UI.
        UpdateUI();
    }

    // Unity Method.
    void OnEnable()
    {
        // StopAllCoroutines in OnDisable stops this, so it starts again on every enable.
        StartCoroutine( "FlashStatusCoroutine" );
    }

    // Unity Method.
    void OnDisable()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Update the UI.
    /// </summary>
    public void UpdateUI()
    {
        this.playerLabel.color = DataManager.ColorForPlayerIndex( this.playerIndex);
        this.playerLabel.GetComponent<Shadow>().effectColor = DataManager.ColorForPlayerIndex( this.playerIndex ).SetAlpha( Constants.TEXT_SHADOW_ALPHA );
        // The shown number is the enum's integer value plus one.
        this.playerLabel.text = string.Format( "{0} {1}", LocaleManager.Value("ui", "player").ToUpper(), (int)playerIndex + 1 );

        // Refresh all the prompts.
        for ( int index = 0; index < inputLabels.Count; index++ )
        {
            inputLabels[index].RefreshDisplay( null );
        }

        // Also resets the status color to white.
        SetStatusLabel( string.Empty );
    }

    // Unity Method.
    void Update()
    {
        // Polled every frame. The state checks below treat KeyCode.None as no key held.
        lastKeyCode = Rewired.ReInput.controllers.Keyboard.PollForFirstKey().keyboardKey;

        // Once the keys are released after choosing, jump into remapping.
        if ( this.state == KeyboardLayoutState.AboutToRemap && this.lastKeyCode == KeyCode.None )
        {
            // Waiting for every key to be released stops the key that began the remap from being
            // captured as the new binding.
            SetState( KeyboardLayoutState.Remapping );
        }

        // Only the first key pressed counts. Whether it is rejected or assigned, the layout moves
        // on, so each remap gets one attempt.
        if ( this.state == KeyboardLayoutState.Remapping && this.lastKeyCode != KeyCode.None )
        {
            // All four players' maps are checked, including this one. A key already used anywhere
            // is rejected, even one already bound to this action.
            if ( KeyIsTaken( this.lastKeyCode ) )
            {
                AudioManager.Play( this.errorAudio );
                SetStatusLabel( LocaleManager.Value( "controls", "keyTaken" ), true );
            }
            else
            {
                AudioManager.Play( this.successAudio );
                AssignLastKey();
            }

            // Stays here until the key is released, so the held key is not read again as another
            // remap.
            SetState( KeyboardLayoutState.DoneRemapping );
        }

        if ( this.state == KeyboardLayoutState.DoneRemapping && this.lastKeyCode == KeyCode.None )
        {
            SetState( KeyboardLayoutState.Idle );
        }
    }

    #region Methods

    /// <summary>
    /// Flash lthe player's color to indicate success.
    /// </summary>
    private void Flash()
    {
        this.flasher.color = DataManager.ColorForPlayerIndex( this.playerIndex ).SetAlpha( 0.5f );
        // Fades from half alpha to clear over 0.25 s. SetUpdate(true) makes the tween ignore
        // Time.timeScale.
        this.flasher.DOColor( DataManager.ColorForPlayerIndex( this.playerIndex ).SetAlpha( 0f ), 0.25f ).SetRelative( false ).SetUpdate( true );
    }

    /// <summary>
    /// Flashes the status label when inactive.
    /// </summary>
    /// <returns>Wait between calls.</returns>
    private IEnumerator FlashStatusCoroutine()
    {
        // Wait forever.
        while ( true )
        {
            // Only alpha changes here: 1, 0.5, 0.25, then 0.5 held for two waits. The error red
            // set by SetStatusLabel survives the flashing.
            this.statusLabel.color = this.statusLabel.color.SetAlpha( 1.0f );
            yield return flashSpeedWait;

            this.statusLabel.color = this.statusLabel.color.SetAlpha( 0.5f );
            yield return flashSpeedWait;

            this.statusLabel.color = this.statusLabel.color.SetAlpha( 0.25f );
            yield return flashSpeedWait;

            this.statusLabel.color = this.statusLabel.color.SetAlpha( 0.5f );
            yield return flashSpeedWait;
            yield return flashSpeedWait;
        }
    }

    /// <summary>
    /// Assigns the last key recorded if its valid.
    /// </summary>
    private void AssignLastKey()
    {
        Rewired.ControllerMap keymap = ControllerManager.shared.KeyMapForPlayer( playerIndex );
        // The action must already have at least one keyboard mapping, or First() throws.
        KeyCode existingKey = keymap.GetElementMapsWithAction( actionType.ToString() ).First().keyCode;

        // Every mapping on the old key moves to the new key, so actions sharing that key move
        // together. Modifiers, action and axis contribution are kept.
        foreach ( Rewired.ActionElementMap elementMap in keymap.GetElementMaps() )
        {
            if ( elementMap.keyCode == existingKey )
            {
                Rewired.ElementAssignment newAssignment = new Rewired.ElementAssignment( lastKeyCode, elementMap.modifierKeyFlags, elementMap.actionId, elementMap.axisContribution );
                // Setting elementMapId makes ReplaceElementMap overwrite that entry instead of
                // adding a new one.
                newAssignment.elementMapId = elementMap.id;
                keymap.ReplaceElementMap( newAssignment );
            }
        }

        Flash();
        UpdateUI();
    }

    /// <summary>
    /// Determine if a key is taken my any player.
    /// </summary>
    /// <param name="keycode">The key being checked.</param>
    /// <returns>True if any player already has that key.</returns>
    private bool KeyIsTaken( KeyCode keycode )
    {
        bool result = false;

        // Relies on Player1 through Player4 being consecutive enum values.
        for ( PlayerIndex index = PlayerIndex.Player1; index <= PlayerIndex.Player4; index += 1 )
        {
            Rewired.ActionElementMap[] elementMaps = ControllerManager.shared.KeyMapForPlayer( index ).GetElementMaps();

            for ( int elementIndex = 0; elementIndex < elementMaps.Length; elementIndex++ )
            {
                if ( keycode == elementMaps[elementIndex].keyCode )
                {
                    result = true;
                    // Leaves only the inner loop. The outer loop still runs, but result stays
                    // true.
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Set the text on the status label and modify its color.
    /// </summary>
    /// <param name="newStatus">The text to set.</param>
    /// <param name="isError">If true, show as error_red.</param>
    private void SetStatusLabel( string newStatus, bool isError = false )
    {
        this.statusLabel.text = newStatus;
        // Reset to full alpha. FlashStatusCoroutine then varies only the alpha.
        this.statusLabel.color = isError ? Color.red : Color.white;
    }

    /// <summary>
    /// Set the condition of the keyboardLayout.
    /// </summary>
    /// <param name="newState">The new state to go to.</param>
    private void SetState( KeyboardLayoutState newState )
    {
        state = newState;

        // DoneRemapping has no case, so buttons stay disabled until Update returns to Idle.
        switch ( state )
        {
            case KeyboardLayoutState.Idle:
                for ( int i = 0; i < inputLabels.Count; i++ )
                {
                    this.inputLabels[i].GetComponent<Button>().enabled = true;
                }
                break;

            case KeyboardLayoutState.AboutToRemap:
                for ( int i = 0; i < inputLabels.Count; i++ )
                {
                    this.inputLabels[i].GetComponent<Button>().enabled = false;
                }
                SetStatusLabel( LocaleManager.Value( "controls", "chooseKey" ) );
                break;

            case KeyboardLayoutState.Remapping:
                for ( int i = 0; i < inputLabels.Count; i++ )
                {
                    this.inputLabels[i].GetComponent<Button>().enabled = false;
                }
                // Cleared so no key recorded before entering this state is treated as the new
                // binding.
                this.lastKeyCode = KeyCode.None;
                break;
        }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Event handler for remapping initialization.
    /// </summary>
    /// <param name="sender">The ControllerInputLabel sending.</param>
    public void RemapInput( ControllerInputLabel sender )
    {
        // Remembered here because AssignLastKey runs only after the chosen key is pressed and the
        // earlier keys are released.
        actionType = sender.inputActionType;
        SetState( KeyboardLayoutState.AboutToRemap );
    }

    #endregion

    #region Command Handlers

    /// <summary>
    /// Event handler for restoring defaults.
    /// </summary>
    public void RestoreDefaults()
    {
        // Resets only rewiredPlayer's keyboard maps, which are Player1's when playerIndex is None.
        rewiredPlayer.controllers.maps.LoadDefaultMaps( Rewired.ControllerType.Keyboard );

        Flash();
        UpdateUI();
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// The payload must hold a PlayerIndex under "playerIndex".
    /// </summary>
    private void UIElementFocusedEvent ( Hashtable data )
    {
        // Check if this layout is the new focus.
        bool newFocus = (PlayerIndex)data["playerIndex"] == playerIndex;

        // Toggle the focused indicator.
        focusedIndicator.SetActive( newFocus );

        if ( newFocus ) AudioManager.Play( this.focusedAudio );
    }

    #endregion

    #region UI Commands

    public void Deselected()
    {
        focusedIndicator.SetActive( false );
        SetStatusLabel( string.Empty );
    }

    /// <summary>
    /// This layout receives the event it sends, so its own indicator is switched on by
    /// UIElementFocusedEvent.
    /// </summary>
    public void FocusChanged( GameObject sender )
    {
        // Move the indicator.
        focusedIndicator.transform.localPosition = sender.transform.localPosition;

        // Notify that the focus has moved.
        EventManager.shared.TriggerEvent( Notifications.UIElementFocusedEvent, new Hashtable() { { "gameObject", sender }, { "playerIndex", playerIndex } } );
    }

    #endregion
}
