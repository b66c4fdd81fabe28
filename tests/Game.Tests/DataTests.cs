using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The data under src/Resources, as the game loads it.
public class DataTests : World {
    [Fact]
    public void TheHeroesModesPlanetsAndMapsAreLoadedAndEachMapCanBeLoaded() {
        Boot();
        DataManager data = DataManager.shared;

        Assert.Equal(8, data.Characters().Count);
        Assert.Single(data.Characters(true), c => c.randomCharacter);
        Assert.Equal(8, data.Characters().Select(c => c.ability.GetType()).Distinct().Count());
        Assert.Equal(5, data.gameModes.Count(m => m.published));
        Assert.Equal(3, data.allPlanets.Count);
        Assert.All(data.allMaps, map => Assert.True(Application.CanStreamedLevelBeLoaded(map.scene)));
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
}
