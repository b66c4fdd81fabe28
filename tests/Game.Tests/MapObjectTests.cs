using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// The map's objects and objectives at work in a match started from match setup, and the effects they show.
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

    [Fact]
    public void ARelativeRumbleStartedAgainMidShakeSettlesWhereTheObjectRests() {
        var block = new GameObject("Block");
        block.transform.localPosition = new Vector3(-4f, -2f, 0f);
        Rumble rumble = block.AddComponent<Rumble>();
        rumble.relative = true;
        Engine.Step();
        rumble.StartRumble();
        Engine.Run(3);
        rumble.StartRumble();
        Until(() => !rumble.isRumbling, 300);

        Assert.Equal(new Vector3(-4f, -2f, 0f), block.transform.localPosition);
    }

    // A bounce ends with its shadow faded out; disabled mid-bounce and enabled again without a bounce, it stays put.
    [Fact]
    public void ABounceFadesItsShadowAndEndsWhenItsObjectIsDisabled() {
        Boot();
        var shadow = new GameObject("Shadow");
        shadow.AddComponent<SpriteRenderer>();
        shadow.SetActive(false);
        var item = new GameObject("Item");
        item.AddComponent<SpriteRenderer>();
        Bounce bounce = item.AddComponent<Bounce>();
        bounce.shadow = shadow;
        bounce.shadowFadesOut = true;
        bounce.bounceChance = 0f;

        bounce.StartBouncing();
        Until(() => bounce.IsBouncing(), 5);
        Until(() => !bounce.IsBouncing(), 60);
        Engine.Run(90);
        Assert.Equal(0f, item.transform.GetChild(0).GetComponent<SpriteRenderer>().color.a);

        bounce.StartBouncing();
        Engine.Run(4);
        float y = item.transform.localPosition.y;
        item.SetActive(false);
        Engine.Run(60);
        item.SetActive(true);
        Engine.Run(10);
        Assert.False(bounce.IsBouncing());
        Assert.Equal(y, item.transform.localPosition.y);
    }

    [Fact]
    public void AFlickeringUIImageBlinks() {
        var icon = new GameObject("Icon");
        icon.SetActive(false);
        Image image = icon.AddComponent<Image>();
        icon.AddComponent<ContinuousFX>().flickers = true;
        icon.SetActive(true);

        Until(() => image.color.a == 0f, 60);
    }
}
