/*
 * Boots the game and checks the data it loads: each map in DataManager names a scene that can be
 * loaded, and a locale lookup gives its text or a placeholder. A Notice shows the message it was
 * given. An audio event with no clips of its own plays the events it contains.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The data under src/Resources, as the game loads it.
public class DataTests : World {
    [Fact]
    public void EachMapOfThePlanetsCanBeLoaded() {
        Boot();

        Assert.NotEmpty(DataManager.shared.allMaps);
        Assert.All(DataManager.shared.allMaps, map => Assert.True(Application.CanStreamedLevelBeLoaded(map.scene)));
    }

    [Fact]
    public void AKeyGivesItsTextAndAMissingKeyGivesThePlaceholder() {
        Boot();

        Assert.Equal("Yes", LocaleManager.Value("ui", "yes"));
        Assert.Equal("[---]", LocaleManager.Value("ui", "noSuchKey"));
    }

    [Fact]
    public void ANoticeMadeFromItsPrefabShowsItsMessage() {
        Boot();

        UIManager.Notice("Title", "A message");
        Engine.Run(2);

        Notice notice = Object.FindObjectOfType<Notice>();
        Assert.Contains("A message", notice.messageText.text);
    }

    [Fact]
    public void ARandomAudioEventMadeOnlyOfOtherEventsPlaysThem() {
        Boot();
        // Instantiate gives a copy, so clearing its clips and adding an event leaves the loaded
        // asset unchanged for other tests.
        AudioEvent both = Object.Instantiate(Resources.Load<AudioEvent>("Audio Events/UI Select"));
        both.audioClips.Clear();
        both.audioEvents.Add(Resources.Load<AudioEvent>("Audio Events/UI Error"));

        AudioManager.PlayNow(both);

        // A child of the AudioManager named after the inner event shows that the inner event was
        // played, since the outer event has no clips of its own.
        Assert.NotNull(AudioManager.shared.transform.Find("UI Error"));
    }
}
