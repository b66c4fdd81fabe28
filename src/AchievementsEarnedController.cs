/*
 * Shows each achievement that AchievementsManager reports as newly earned, one at a time, and then
 * moves on to the next scene. Awake has the manager check and save achievements, and leaves at
 * once if none are new. Start hides the canvas and starts a coroutine that empties the manager's
 * newAchievements collection. For each entry, that coroutine slides a card in from the left, plays
 * its earned animation and slides it out to the right. Done picks the scene to go to.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using UnityEngine;

public class AchievementsEarnedController : MenuController
{
    [Header("Components")]
    public Canvas canvas;
    public CanvasGroup container;
    public AchievementProgress achievementUI;
    public UnityEngine.UI.Text countLabel;

    /// <summary>
    /// Cached in Start so every card slides in relative to the same resting place.
    /// </summary>
    private Vector3 containerHomePosition;

    // -

    public override void Awake()
    {
        base.Awake();

        // Check if any achievements are "newly earned"
        AchievementsManager.shared.CheckAndSave();

        if (AchievementsManager.shared.newAchievements.Count <= 0) {
            // With nothing new, the scene is left straight away, with no animation.
            Done(true);
        }
    }

    private void Start()
    {
        canvas.enabled = false;

        // Cache
        containerHomePosition = container.transform.position;

        container.alpha = 0f;
        StartCoroutine("ShowNewAchievements");
    }

    // -

    private IEnumerator ShowNewAchievements()
    {
        // The total is read before the loop removes entries. With three new achievements, the
        // label reads 1 / 3, then 2 / 3, then 3 / 3.
        int totalCount = AchievementsManager.shared.newAchievements.Count;
        int currentCount = 1;
        WaitForSeconds beatWait = new WaitForSeconds(0.35f);
        while (AchievementsManager.shared.newAchievements.Count > 0) {
            canvas.enabled = true;

            Achievement currentAchievement = AchievementsManager.shared.newAchievements.First();
            achievementUI.SetAchievement(currentAchievement);
            // Removing the shown entry is what lets the while loop end once every new achievement
            // has been shown.
            AchievementsManager.shared.newAchievements.Remove(currentAchievement);

            countLabel.text = string.Format("{0} / {1}", currentCount, totalCount);

            container.alpha = 0f;
            container.DOFade(1f, 0.25f).SetRelative(false).SetEase(Ease.OutCubic);
            // The card starts 5 units left of home and moves there while fading in over 0.25 s. On
            // exit it moves 5 units to the right.
            container.transform.position = containerHomePosition + Vector3.left * 5f;
            container.transform.DOMove(containerHomePosition, 0.25f).SetRelative(false).SetEase(Ease.OutCubic);
            yield return StartCoroutine(achievementUI.JustEarnedAnimation());

            container.DOFade(0f, 0.25f).SetRelative(false).SetEase(Ease.InCubic);
            container.transform.DOMove(containerHomePosition + Vector3.right * 5f, 0.25f).SetRelative(false).SetEase(Ease.InCubic);

            // The 0.35 s pause outlasts the 0.25 s exit tweens before the next card resets its
            // position and alpha.
            yield return beatWait;

            ++currentCount;
        }

        Done();
    }

    // -

    public void Done(bool immediately = false)
    {
        // A pending player setup or match scene is kept as the target. Any other next scene is
        // replaced by the interstitial scene.
        bool shouldGoBack = (GameState.shared.nextScene == "PlayerSetupScene" || GameState.shared.nextScene == "MatchScene");
        string nextScene = shouldGoBack ? GameState.shared.nextScene : "InterstitialScene";
        SetNextScene(nextScene, immediately);
    }
}
