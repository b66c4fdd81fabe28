using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The game's own core rules: preferences, features, the build's expiry.
public class CoreTests : World {
    [Fact]
    public void PreferencesAreKeptAcrossAReload() {
        PreferencesManager.SetFloat(PreferencesManager.musicVolume, 0.3f, true);
        PreferencesManager.SetBool(PreferencesManager.bloom, false, true);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(dataDir, "elsewhere"));
        Assert.Equal(0.8f, PreferencesManager.GetFloat(PreferencesManager.musicVolume), 3);

        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);

        Assert.Equal(0.3f, PreferencesManager.GetFloat(PreferencesManager.musicVolume), 3);
        Assert.False(PreferencesManager.GetBool(PreferencesManager.bloom));
        PreferencesManager.RestoreDefault(PreferencesManager.bloom);
        Assert.True(PreferencesManager.GetBool(PreferencesManager.bloom));
    }

    [Fact]
    public void AnObjectHangingOnAFeatureThatIsOffIsHidden() {
        var training = new GameObject("Training");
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
        Version.expiration = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
        try {
            Boot();
            Engine.Run(400);
        } finally {
            Version.expiration = expiration;
        }

        Assert.Equal("Boot", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Contains(Version.title, UnityEngine.Object.FindObjectOfType<BuildCheckController>().infoLabel.text);
    }
}
