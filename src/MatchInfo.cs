/*
 * Shows a read-only summary of the current match settings taken from GameState: mode icon and
 * title, map image and name, and name/value rows for modifier, powerups, abilities and bots. Start
 * makes its ContainerPanel unfocused and non-interactable, then draws once. When showStateUpdates
 * is set, it redraws on every game-state update event.
 */
using UnityEngine;
using UnityEngine.UI;
using QUAMEBEX;
using System.Collections;

/// <summary>
/// Information display for this match.
/// </summary>
public class MatchInfo : MonoBehaviour
{
    public Image modeImage;
    public Text modeLabel;
    public Image mapImage;
    public Text mapLabel;
    public NameValueLabel modifierLabel;
    public NameValueLabel powerupsLabel;
    public NameValueLabel abilitiesLabel;
    public NameValueLabel headstartLabel;
    public NameValueLabel botsLabel;

    public bool showRandomMap;
    bool firstLoad;

    public bool showStateUpdates = true;

    /// <summary>
    /// Unity Method.
    /// </summary>
    void Awake()
    {
        // firstLoad is passed to each SetNameValue and cleared at the end of UpdateUI, so only the
        // first draw sends true.
        this.firstLoad = true;

        if (this.showStateUpdates)
        {
            EventManager.shared.StartListening(this, Notifications.GameStateUpdatedEvent, UpdateUI, false);
        }
    }

    /// <summary>
    /// Unity Method.
    /// </summary>
    void Start()
    {
        // A ContainerPanel is needed on the same object; these calls expect one to be there.
        GetComponent<ContainerPanel>().SetFocused( false );
        GetComponent<ContainerPanel>().SetInteractable( false );
        UpdateUI();
    }

    #region Local Methods

    /// <summary>
    /// Update the UI.
    /// </summary>
    private void UpdateUI( Hashtable data = null )
    {
        // Check if the mode was chosen.
        if ( GameState.shared.mods.selectedGameMode > -1 )
        {
            // A selectedGameMode of -1 or lower means no mode is chosen, and the mode image and
            // title keep whatever they showed before.
            modeImage.sprite = DataManager.shared.CurrentGameMode.icon;
            modeLabel.text = DataManager.shared.CurrentGameMode.Title( GameState.shared.mods.challengeMode );
        }

        mapImage.sprite = DataManager.SpriteForCurrentMap( showRandomMap );
        mapLabel.text = DataManager.SelectedMapName( showRandomMap );

        // Check if the mode was chosen.
        if ( GameState.shared.mods.selectedGameMode > -1 )
        {
            modifierLabel.SetNameValue( DataManager.shared.CurrentGameMode.Modifier(), GameState.shared.mods.modifier.ToString() + DataManager.shared.CurrentGameMode.UnitsShort(), firstLoad );
            // A timer at or above MAX_POWERUPS_TIMER shows as OFF; a smaller value such as 30
            // shows as "30s".
            powerupsLabel.SetNameValue( LocaleManager.Value("ui", "powerups"), GameState.shared.mods.powerupsTimer < Constants.MAX_POWERUPS_TIMER ? GameState.shared.mods.powerupsTimer + "s" : LocaleManager.OFF.ToUpper(), firstLoad );
            abilitiesLabel.SetNameValue( LocaleManager.Value("ui", "abilities"), GameState.shared.mods.abilitiesOn ? LocaleManager.ON.ToUpper() : LocaleManager.OFF.ToUpper(), firstLoad );

            // Challenge mode shows the bot skill title in place of the number of bots allowed.
            if (GameState.shared.mods.challengeMode)
            {
                botsLabel.SetNameValue( LocaleManager.Value("ui", "botSkill"), DataManager.shared.TitleForBotSkill(GameState.shared.mods.botSkill), firstLoad );
            }
            else
            {
                botsLabel.SetNameValue( LocaleManager.Value("ui", "botsAllowed"), GameState.shared.mods.numberOfBotsAllowed.ToString(), firstLoad );
            }
        }
        
        firstLoad = false;
    }

    #endregion
}
