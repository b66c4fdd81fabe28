using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QUAMEBEX;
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
        // The gates are sorted by name because FindObjectsOfType gives no set order, so each index
        // names the same gate on every run.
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
        // The first start comes after one Step, so Start has run. The second comes three frames
        // in, while the block is off its rest.
        rumble.StartRumble();
        Engine.Run(3);
        rumble.StartRumble();
        Until(() => !rumble.isRumbling, 300);

        // A relative rumble must settle at (-4,-2), not at the shaken spot where it was restarted.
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
        // There is no chance of a further bounce, so one bounce ends it.
        bounce.bounceChance = 0f;

        bounce.StartBouncing();
        Until(() => bounce.IsBouncing(), 5);
        Until(() => !bounce.IsBouncing(), 60);
        Engine.Run(90);
        Assert.Equal(0f, item.transform.GetChild(0).GetComponent<SpriteRenderer>().color.a);

        bounce.StartBouncing();
        Engine.Run(4);
        // This y is taken four frames into a second bounce. After 60 frames disabled and 10
        // enabled, it must be unchanged.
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
        // The icon is inactive while its parts are added, so ContinuousFX's Awake and OnEnable see
        // flickers already set.
        icon.SetActive(false);
        Image image = icon.AddComponent<Image>();
        icon.AddComponent<ContinuousFX>().flickers = true;
        icon.SetActive(true);

        Until(() => image.color.a == 0f, 60);
    }

    [Fact]
    public void MarkersLeftInThePoolByTheLastMatchTakeTheNextMatchsClaims() {
        var errors = new List<string>();
        Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
        // Errors logged during the two matches are collected. The handler comes off in finally
        // because the event is static.
        Application.logMessageReceived += log;
        try {
            Play(4, 1);
            Type("1 Move Vertical 1 18", "wait 40");
            // played again: the markers go back to the pool, and the next match's first claim reuses one of them
            NetManager.shared.UnreadyAllClients();
            StartMatch();
            Type("1 Move Vertical 1 18", "wait 40");

            Assert.Empty(errors);
            Assert.Contains(DataManager.shared.ObjectsOfType<Marker>(), m => m.owner == Player(0));
        } finally {
            Application.logMessageReceived -= log;
        }
    }

    [Fact]
    public void GatesToggledTwiceWithinTheirColliderDelayEndAsTheyBegan() {
        Play(0, 1, planet: 1, map: 1);
        TriggerWall[] gates = UnityEngine.Object.FindObjectsOfType<TriggerWall>().OrderBy(g => g.name).ToArray();
        // two switches of the gates' trigger pressed at once
        for (int i = 0; i < 2; i++) {
            // The same trigger is sent twice in one frame, and the two toggles must cancel.
            EventManager.shared.TriggerEvent(Notifications.TriggerEvent, new Hashtable { { "trigger", gates[0].trigger } });
        }
        Engine.Run(20);

        Assert.Equal(new[] { false, true }, gates.Select(g => g.coll2D.enabled));
    }

    // Unity steps physics 50 times a second by default, so some 60 Hz frames have no physics step.
    [Fact]
    public void AHeroStandingOnAChestOpensItInItsTimeToOpen() {
        Play(3, 1, map: 1);
        // A step of 0.02 s gives 50 steps a second, so at 60 frames a second only five frames in
        // six carry one.
        Time.fixedDeltaTime = 0.02f;
        TreasureChest chest = UnityEngine.Object.FindObjectsOfType<TreasureChest>().OrderBy(c => c.name).First();
        // from (-5,-3) three tiles right and one up onto the chest at (-2,-2)
        Type("1 Move Horizontal 1 30", "wait 46", "1 Move Vertical 1 6", "wait 22");

        // timeToOpen is read once, while the chest still exists, so 2 s gives a bound of 130
        // frames. Unity's null check then sees the destroyed chest as null.
        Until(() => chest == null, (int)(chest.timeToOpen * 60) + 10);
    }

    [Fact]
    public void FourSpawnPointsGetFourPlayers() {
        Boot();
        // two in the corners and two beside the centre
        var points = new[] { new Vector3(-4, -3), new Vector3(4, 3), new Vector3(-1, 0), new Vector3(1, 0) }.Select(p => {
            var point = new GameObject("Spawn Point");
            point.transform.position = p;
            point.AddComponent<SpriteRenderer>();
            return point.AddComponent<Tile_SpawnPoint>();
        }).ToArray();

        Assert.Equal(new[] { PlayerIndex.Player1, PlayerIndex.Player2, PlayerIndex.Player3, PlayerIndex.Player4 }, points.Select(p => p.playerIndex).OrderBy(i => i));
        Engine.Step(); // their Start empties the list they share
    }

    [Fact]
    public void TheOpenAreaIsAskedOfTheEdgeOfAnEvenSizedMap() {
        Boot();
        var container = new GameObject("Map Container");
        // The container stays inactive until its width and height are set, so the map's Awake and
        // OnEnable see 12 by 8.
        container.SetActive(false);
        var map = container.AddComponent<MapInformation>();
        map.mapInfo.width = 12;
        map.mapInfo.height = 8;
        container.SetActive(true);
        Engine.Run(200);

        Assert.Equal(5, map.OpenAreaSize(new Vector3(5.6f, 3.6f), 5));
    }
}
