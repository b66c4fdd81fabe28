/*
 * Checks two of the game's rules in the headless engine. The first test makes a FeatureDependency
 * object for a feature that is off and one for a feature that is on, then checks that only the
 * first stays inactive once both are switched on. The second test boots with an expiry date that
 * has already passed and checks that the game stays in Boot and shows the expiry message.
 */
using System;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The game's own core rules: features, the build's expiry.
public class CoreTests : World {
    [Fact]
    public void AnObjectHangingOnAFeatureThatIsOffIsHidden() {
        var training = new GameObject("Training");
        // The objects are inactive while their feature is set, so the switch-on below is the step
        // the assertions test.
        training.SetActive(false);
        training.AddComponent<FeatureDependency>().feature = QUAMEBEX.Features.TRAINING;
        var bots = new GameObject("Bots");
        bots.SetActive(false);
        bots.AddComponent<FeatureDependency>().feature = QUAMEBEX.Features.BOTS;

        training.SetActive(true);
        bots.SetActive(true);

        Assert.False(training.activeSelf);
        Assert.True(bots.activeSelf);
    }

    [Fact]
    public void AnExpiredBuildStopsAtTheBuildCheck() {
        string expiration = Version.expiration;
        // Yesterday's date in the yyyy-MM-dd form means the build counts as expired on whatever
        // day the test runs.
        Version.expiration = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
        try {
            Boot();
            Engine.Run(400);
        } finally {
            Version.expiration = expiration;
        }

        Assert.Equal("Boot", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Contains("This build expired on", UnityEngine.Object.FindObjectOfType<BuildCheckController>().infoLabel.text);
    }
}
