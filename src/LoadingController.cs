/*
 * Shows the loading screen: Start begins the object pool and audio loads, then each frame Update
 * averages their progress into the bar and percent label, invoking Exit once both report 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;

public class LoadingController : SplashScreenController
{
    public Slider progressBar;
    public Text progressLabel;
    public Text infoLabel;

    private bool doneLoading;

    private void Awake()
    {
        Cursor.visible = false;
        doneLoading = false;
    }

    public override void Start()
    {
        base.Start();

        UpdateText();

        AspectRatioManager.UpdateScreenResolution();
        ObjectPool.shared.Initialize();
        AudioManager.shared.Initialize();
    }

    private void UpdateText()
    {
        infoLabel.text = Version.title;
        infoLabel.text += "\n";
        infoLabel.text += Copyright.CopyrightText();
    }

    private void Update()
    {
        // Each source counts for half: pool 1.0 and audio 0.5 give 0.75, shown as 75%.
        float progress = (ObjectPool.shared.loadingProgress + AudioManager.shared.loadingProgress) / 2.0f;

        progressBar.value = progress;
        progressLabel.text = string.Format("{0}: {1}%", LocaleManager.Value("ui", "loading").ToUpper(), (int)(progress * 100));

        // doneLoading makes sure Exit is invoked once, even though progress stays at 1 on later
        // frames.
        if (!doneLoading && progress >= 1)
        {
            doneLoading = true;
            Invoke("Exit", 0);
        }
    }
}
