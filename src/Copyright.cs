using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using QUAMEBEX;

/// <summary>
/// Displays the copyright.
/// </summary>
public class Copyright : MonoBehaviour {
    // Cached references.
    private Text text;

    /// <summary>
    /// Unity Method.
    /// </summary>
    private void Awake() {
        this.text = GetComponent<Text>();
        UpdateUI();

        // Registering in Awake puts the handler in place before Start, so version data that
        // arrives later still refreshes the text.
        EventManager.shared.StartListening(this, Notifications.CloudDataReceivedEvent, CloudDataReceivedEvent, false);
    }

    private void UpdateUI() {
        this.text.text = Tools.FormatText(CopyrightText() + VersionCheck());
    }

    #region Static Methods

    public static string CopyrightText() {
        return string.Format("©2017 {0}, {1} {2}", Version.company, LocaleManager.Value("ui", "version"), Version.String());
    }

    private string VersionCheck()
    {
        // If there is an update available, suggest it.
        if (Version.UpdateAvailable())
        {
            // The callout begin/end codes wrap the notice and are processed by Tools.FormatText in
            // UpdateUI. When no update is available, the empty string leaves the line unchanged.
            return " " + Constants.CALLOUT_CODE_BEGIN + "< " + LocaleManager.Value("ui", "updateAvailable") + " >" + Constants.CALLOUT_CODE_END;
        }

        return string.Empty;
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Cloud data of any other type is ignored. The cast assumes data always holds a "type" entry
    /// of CloudDataType.
    /// </summary>
    public void CloudDataReceivedEvent(System.Collections.Hashtable data) {
        // Make sure we're working with the version.
        if ((CloudDataType)data["type"] != CloudDataType.Version) return;

        UpdateUI();
    }

    #endregion
}
