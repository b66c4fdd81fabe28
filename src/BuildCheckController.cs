using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BuildCheckController : MonoBehaviour
{
    public Text infoLabel;

    private float delay;
    private bool canContinue = true;
    private string nextScene = "LoadingScene";

    // -

    private void Awake()
    {
        Cursor.visible = false;

        infoLabel.text = string.Empty;

        CheckBuildExpiration();
        CheckReleaseInfo();

        UpdateText();

        UIManager.ScreenFadeIn();

        if (canContinue) {
            // Text on the label means there is a notice to read, so the five-second wait runs
            // before the fade-out.
            if (!string.IsNullOrEmpty(infoLabel.text)) {
                delay = 5f;
                StartCoroutine("Continue");
            } else {
                SceneManager.LoadScene(nextScene);
            }
        }
    }

    // -

    private void UpdateText()
    {
        if (!string.IsNullOrEmpty(infoLabel.text)) {
            infoLabel.text += "\n\n";
            infoLabel.text += Version.title;
            infoLabel.text += "\n";
            infoLabel.text += Copyright.CopyrightText();
        }
    }

    // -

    private void CheckBuildExpiration()
    {
        if (Tools.BuildExpired()) {
            string titleString = string.Empty;
            titleString += string.Format(LocaleManager.Value("build", "expired"), Version.expiration);
            titleString += "\n\n";
            titleString += LocaleManager.Value("build", "expiredInstructions");
            infoLabel.text = titleString;

            // Clearing canContinue leaves the player on this screen with the expiry message, and
            // no scene is ever loaded.
            canContinue = false;
        }
    }

    // -

    private void CheckReleaseInfo()
    {
        // An expiry message already on the label wins, so release info is not added to it.
        if (!string.IsNullOrEmpty(infoLabel.text)) { return; }

        string titleString = string.Empty;

        if (Version.prerelease) {
            titleString += LocaleManager.Value("build", "preReleaseInfo");
        }

        // The expiration notice is added to prerelease text when both apply.
        if (!string.IsNullOrEmpty(Version.expiration)) {
            titleString += "\n\n";
            titleString += string.Format(LocaleManager.Value("build", "expiration"), Version.expiration);
            titleString += "\n";
        }

        infoLabel.text = titleString;
    }

    // -

    private IEnumerator Continue()
    {
        yield return new WaitForSeconds(delay);

        // The scene loads only after the fade-out finishes, through its callback.
        UIManager.ScreenFadeOut(() =>
        {
            SceneManager.LoadScene(nextScene);
        });
    }
}
