using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

// The map's objects and objectives at work in a match started from match setup.
public class MapObjectTests : World {
    [Fact]
    public void SteppingOnJungleTemplesSwitchTogglesItsGatesAndSetsItsBlockMoving() {
        UnityEngine.Random.InitState(2);
        Boot();
        for (int i = 0; i < 600 && SceneManager.GetActiveScene().name != "TitleScene"; i++) {
            Engine.Step();
        }
        // Versus; the mode; planet Jungle; map Jungle Temple; 1 round to win; 1 bot; continue; the lobby
        Type("wait 30", "1 Submit", "wait 60", "1 Submit", "wait 20", "1 Right", "wait 20", "1 Submit", "wait 20", "1 Right", "wait 20",
            "1 Submit", "wait 20", "1 Left", "1 Submit", "wait 20", "1 Cancel", "wait 20", "1 Left", "1 Submit", "wait 20",
            "1 Right", "1 Submit", "wait 20", "1 Submit", "wait 120", "1 Submit", "wait 30", "1 Submit", "wait 30", "1 Start", "wait 600", "1 Fire", "wait 300");
        TriggerWall[] gates = UnityEngine.Object.FindObjectsOfType<TriggerWall>().OrderBy(g => g.name).ToArray();
        Movable block = UnityEngine.Object.FindObjectOfType<Movable>();
        Assert.Equal(new[] { false, true }, gates.Select(g => g.coll2D.enabled));
        Type("1 Move Horizontal 1 18", "wait 40", "1 Move Vertical 1 70", "wait 60");

        Assert.Equal(new[] { true, false }, gates.Select(g => g.coll2D.enabled));
        Assert.True(block.transform.position.x > -3.5f);
    }
}
