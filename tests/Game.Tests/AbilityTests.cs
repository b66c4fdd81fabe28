using System;
using System.Linq;
using QUAMEBEX;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

// The heroes' abilities and respawns, in versus matches of two players at the keyboard started from match setup
// on Ice Field (player 1 starts at (-4,-3) facing right, player 2 at (4,3); teleporters at (-4,0) and (4,0)).
public class AbilityTests : World {
    // Versus; the mode that many Rights along; 1 round to win; players 1 and 2 join, pick their heroes
    // (that many Rights from Random) and lock them; Start; both ready up.
    static void Play(int mode, int hero1, int hero2) {
        // A fixed seed makes every UnityEngine.Random draw in the match repeat from run to run.
        UnityEngine.Random.InitState(3);
        SceneManager.LoadScene(0);
        Engine.Step();
        Until(() => SceneManager.GetActiveScene().name == "TitleScene", 600);
        Type("wait 30", "1 Submit", "wait 60");
        for (int i = 0; i < mode; i++) {
            Type("1 Right", "wait 10");
        }
        Type("1 Submit", "wait 20", "1 Submit", "wait 20", "1 Submit", "wait 20", "1 Left", "1 Submit", "wait 20", "1 Submit", "wait 20", "1 Submit");
        Until(() => SceneManager.GetActiveScene().name == "PlayerSetupScene", 200);
        Type("wait 30", "1 Submit", "wait 20", "2 Submit", "wait 20");
        for (int i = 0; i < Math.Max(hero1, hero2); i++) {
            // A player with fewer Rights to make waits a frame instead, which keeps the two in
            // step. Heroes 3 and 1 give three rounds, with player 2 moving only in the first.
            Type(i < hero1 ? "1 Right" : "wait 1", i < hero2 ? "2 Right" : "wait 1", "wait 10");
        }
        Type("1 Submit", "wait 20", "2 Submit", "wait 30", "1 Start");
        Until(() => MatchSceneController.shared != null && MatchSceneController.shared.matchState == MatchState.ReadyingUp, 900);
        Type("1 Fire", "2 Fire");
        Until(() => MatchSceneController.shared.matchState == MatchState.RoundActive, 600);
    }

    // holds the axis for as many tiles as asked and waits for the walk to end
    static void Walk(int player, string axis, int direction, int tiles) {
        // Holds for 12 frames a tile less 6, then waits 12 a tile plus 10. Two tiles hold for 18
        // frames and wait 34.
        Type(player + " Move " + axis + " " + direction + " " + (12 * tiles - 6), "wait " + (12 * tiles + 10));
    }

    /// <summary>
    /// Modes and heroes are counted in Rights along their own menus, so Carrier and Knight can both
    /// be 2.
    /// </summary>
    const int Elimination = 0, Carrier = 2, Ninja = 1, Knight = 2, Wizard = 3, Alien = 6, Ghost = 8;

    [Fact]
    public void TheWizardTeleportsBackToItsTarget() {
        Play(Elimination, Wizard, Ninja);
        Type("1 Ability", "wait 60");
        Walk(1, "Vertical", 1, 2);
        Type("wait 150", "1 Ability", "wait 150");

        Assert.Equal(new Vector3(-3, -3, 0), Player(0).transform.position);
    }

    [Fact]
    public void PlayersKilledAtOnceInACarrierMatchRespawn() {
        Play(Carrier, Ninja, Ninja);
        // each shoots into the teleporter beside it and is hit by the other's shot coming out of the other
        Walk(1, "Horizontal", 1, 2); Walk(1, "Vertical", 1, 3); Walk(1, "Horizontal", -1, 1);
        Walk(2, "Horizontal", -1, 2); Walk(2, "Vertical", -1, 3); Walk(2, "Horizontal", 1, 1);
        Type("wait 60", "1 Fire", "2 Fire", "wait 60");
        Assert.True(Player(0).mortality.dead && Player(1).mortality.dead);

        Until(() => !Player(0).mortality.dead && !Player(1).mortality.dead, 600);
    }

    [Fact]
    public void ADashOutrunsWalking() {
        Play(Elimination, Ninja, Ninja);
        Type("1 Ability", "wait 20");

        // The hero must be five tiles right of the start within 20 frames, where Walk allows 12
        // frames a tile.
        Assert.Equal(new Vector3(1, -3, 0), Player(0).transform.position);
    }

    [Fact]
    public void ASlashKillsTheHeroNextToTheKnight() {
        Play(Elimination, Knight, Ninja);
        // The knight ends at (-3,-2). Player 2 goes seven left and four down from (4,3) to
        // (-3,-1), the tile above it.
        Walk(1, "Horizontal", 1, 1); Walk(1, "Vertical", 1, 1);
        Walk(2, "Horizontal", -1, 7); Walk(2, "Vertical", -1, 4);
        Type("1 Ability", "wait 10");

        Assert.True(Player(1).mortality.dead);
    }

    [Fact]
    public void AnAlienKilledInTheAirIsDownOnTheGround() {
        Play(Elimination, Alien, Ninja);
        Type("1 Ability", "wait 5");
        Player(0).Hit(PlayerIndex.Player2, -Constants.PLAYER_HEALTH);
        Type("wait 30");

        Assert.Equal(0f, Player(0).spriteOffset.y);
    }

    [Fact]
    public void TheGhostStaysHiddenWhileItsAbilityRecharges() {
        Play(Elimination, Ghost, Ninja);
        Type("wait 120", "1 Ability", "wait 60");

        Assert.True(Player(0).ability.RechargePercentage() < 1f);
        Assert.False(Player(0).Visible());
    }
}
