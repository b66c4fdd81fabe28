using System;
using System.Linq;
using System.Threading.Tasks;
using QUAMEBEX;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The hazards and creatures of the planets' maps, in a match started from match setup.
public class HazardTests : World {
    [Fact]
    public void TheYetiOfTheYetiDenFreezesAHeroStandingInItsBreath() {
        // A fixed seed makes every UnityEngine.Random draw repeat from run to run.
        UnityEngine.Random.InitState(1);
        Boot();
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "TitleScene", 600);
        // Versus; the ice planet's third map; 1 round to win; no bots; two players at the keyboard
        Type("wait 30", "1 Submit", "wait 60", "1 Submit", "wait 20", "1 Submit", "wait 20", "1 Right", "wait 10", "1 Right",
            "wait 10", "1 Submit", "wait 20", "1 Left", "1 Submit", "wait 20", "1 Cancel", "wait 20", "1 Left", "1 Submit", "wait 20",
            "1 Submit", "wait 20", "1 Submit", "wait 120", "1 Submit", "wait 30", "2 Submit", "wait 30", "1 Submit", "wait 30",
            "2 Submit", "wait 30", "1 Start");
        Until(() => MatchSceneController.shared != null && MatchSceneController.shared.matchState == MatchState.ReadyingUp, 900);
        Type("1 Fire", "2 Fire");
        Until(() => MatchSceneController.shared.matchState == MatchState.RoundActive, 600);
        Assert.Equal("IceYetiDen", GameState.shared.mapInfo.scene);
        PlayerController hero = GameState.shared.players[0].playerController;

        Type("1 Move Horizontal 1 48", "wait 48");
        // The yeti may take up to 3000 frames to breathe. The hero counts as caught once a
        // FrozenPlayer names it as owner.
        Until(() => UnityEngine.Object.FindObjectsOfType<FrozenPlayer>().Any(f => f.owner == hero), 3000);

        Assert.True(hero.isStunned);
        Until(() => !hero.isStunned && UnityEngine.Object.FindObjectsOfType<FrozenPlayer>().Length == 0, 600);
    }

    // A wanderer that steps to a free neighbouring tile (not to the map's open locations), walled in on all four sides.
    [Fact]
    public void AWandererWalledInStaysPut() {
        Boot();
        NetManager.shared.ResetHost();
        Engine.Run(5);
        foreach (Vector3 side in new[] { Vector3.up, Vector3.right, Vector3.down, Vector3.left }) {
            // The walls sit one tile up, right, down and left of the origin, where the ember is
            // asserted to stay.
            new GameObject("Wall") { transform = { position = side } }.AddComponent<BoxCollider2D>();
        }
        GameObject ember = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Hazards/Ember"));
        ember.GetComponent<Wandering>().mapBased = false;
        UnityEngine.Networking.NetworkServer.Spawn(ember);

        // This runs off the test thread with a 20 s limit, so a wanderer that keeps looking for a
        // free tile fails the test instead of hanging it.
        Assert.True(Task.Run(() => Engine.Run(180)).Wait(20000));
        Assert.Equal(Vector3.zero, ember.transform.position);
    }
}
