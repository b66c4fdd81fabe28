/*
 * Plays matches, and parts of them, through the World helpers. Play starts a match, Player(i)
 * returns a player's controller, Type feeds timed input, and Until steps frames until a condition
 * holds or its frame limit runs out. Some tests set private state through reflection on
 * BotBehavior and GameModeRules to force a bot's dice roll or a drawn round. The save tests write
 * under dataDir, then call Engine.Reset, Scenes.Register and Boot in that order to start the game
 * fresh and read the files back. Tests that hook Application.logMessageReceived count only
 * messages of type Error.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using QUAMEBEX;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// A match: its rules, the player, the bots, the end of a round, and a whole match played through the menus.
public class MatchTests : World {
    /// <summary>
    /// Read on every access, so it returns whichever controller the current match scene has set as
    /// shared.
    /// </summary>
    static MatchSceneController Match { get { return MatchSceneController.shared; } }

    /// <summary>
    /// Read on every access, so Until conditions built on it see each scene change as it happens.
    /// </summary>
    static string Scene { get { return SceneManager.GetActiveScene().name; } }

    [Fact]
    public void AVersusMatchAgainstABotIsPlayedThroughTheMenusToItsWinnerAndBackToTheTitle() {
        // Seeding Unity's random generator makes the random draws of this long run repeat from one
        // run to the next.
        UnityEngine.Random.InitState(2);
        Boot();
        Until(() => Scene == "TitleScene", 600);
        // Versus; mode, planet and map as they are; Left/Right on the rows: 1 round to win, 1 bot; continue
        Type("wait 30", "1 Submit", "wait 60", "1 Submit", "wait 20", "1 Submit", "wait 20", "1 Submit", "wait 20",
            "1 Left", "wait 5", "1 Left", "wait 5", "1 Submit", "wait 20", "1 Right", "wait 5", "1 Submit", "wait 20", "1 Submit");
        Until(() => Scene == "PlayerSetupScene", 120);
        // These are checked before the lobby, so a wrong row value fails here instead of as a
        // timeout much later.
        Assert.Equal(1, GameState.shared.mods.modifier);
        Assert.Equal(1, GameState.shared.mods.numberOfBotsAllowed);
        Type("wait 30", "1 Submit", "wait 30", "1 Submit", "wait 30", "1 Start");
        Until(() => Scene == "MatchScene", 600);
        // Fire readies up, then skips each round's results as they are typed out
        for (int i = 0; i < 150 && !Texts().Contains("WINS!"); i++) {
            Type("1 Fire", "wait 120");
        }

        Assert.Equal(MatchState.MatchOver, Match.matchState);
        // The banner text must be the title of the rules' winner, upper-cased, followed by "
        // WINS!", which ties the screen to GameModeRules.Winner.
        Assert.Contains(Match.rules.Winner().characterInfo.Title().ToUpper() + " WINS!", Texts());
        Type("wait 60", "1 Move Vertical -1", "wait 5", "1 Move Vertical -1", "wait 5", "1 Submit");
        Until(() => Scene == "AchievementsEarnedScene", 300);
        Until(() => Scene == "TitleScene", 900);
        Type("wait 30", "1 Move Vertical -1", "wait 5");
        // The title screen's selection starts one item above Challenge, so a single Down lands on
        // it.
        Assert.Equal("Challenge", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
    }

    [Fact]
    public void AKillEndsTheRoundAndTheLastPlayerStandingScores() {
        Play(0, 1, 2);

        // A hit of -PLAYER_HEALTH credited to Player1 takes the second player's full health. The
        // single Step below gives the rules one frame to end the round.
        Player(1).Hit(PlayerIndex.Player1, -Constants.PLAYER_HEALTH);
        Engine.Step();

        Assert.Equal(MatchState.RoundOver, Match.matchState);
        Assert.Same(Player(0), Match.rules.Winner());
        Assert.Equal(1f, Player(0).score);
    }

    [Fact]
    public void ScoringToTheCapEndsTheMatch() {
        Play(1, 1);

        // Scoring the whole scoreCap in one call ends the match outright, not just the round,
        // within one frame.
        Player(1).Scored(Player(1).scoreCap);
        Engine.Step();

        Assert.Equal(MatchState.MatchOver, Match.matchState);
        Assert.Same(Player(1), Match.rules.Winner());
    }

    // A pickup leaves play at once: a second hero on its tile gets nothing, and it is gone when its duration ends.
    [Fact]
    public void APowerupPickedUpIsCountedAndSpeedsThePlayerUntilItsNextLife() {
        Play(1, 1);
        PlayerController me = Player(0);
        // Placing the pickup on the player makes it overlap at once. Two frames let the trigger
        // fire, which doubles runVelocity from the default of 1f that the second player still has
        // below.
        GameObject powerup = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Powerups/RunVelocity"), me.transform.position, Quaternion.identity);
        NetworkServer.Spawn(powerup);
        Engine.Run(2);
        Assert.Equal(2f, me.powerups.runVelocity);
        Assert.Equal(1, me.matchStats.matchPowerupsCollected);
        Assert.Empty(DataManager.shared.ObjectsOfType<Powerup>());
        Player(1).transform.position = powerup.transform.position;
        Engine.Run(2);
        Assert.Equal(1f, Player(1).powerups.runVelocity);
        // That is fifteen seconds at 60 frames a second plus 30 frames of slack for the pickup's
        // duration to run out.
        Until(() => powerup == null, 15 * 60 + 30);

        me.Hit(PlayerIndex.Player2, -Constants.PLAYER_HEALTH);
        Until(() => !me.mortality.dead, 300);

        // After death and respawn, runVelocity is back at the default 1f, so the boost did not
        // outlive that life.
        Assert.Equal(1f, me.powerups.runVelocity);
    }

    [Fact]
    public void ABotInAMatchWalksAndShoots() {
        Play(0, 1);
        PlayerController bot = Player(1);

        Until(() => bot.matchStats.matchSteps > 0 && bot.matchStats.matchShotsFired > 0);
    }

    // the bot's (player 2's) private field, set first when a value is given
    static object BotField(string name, object value = null) {
        // GetField returns null for a misspelled name, and the next call then throws, so the test
        // fails loudly.
        var field = typeof(BotBehavior).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // A null value means read only, which is why this helper can never write a null into the
        // field.
        if (value != null) {
            field.SetValue(Player(1).GetComponent<BotBehavior>(), value);
        }
        return field.GetValue(Player(1).GetComponent<BotBehavior>());
    }

    // Bumped, a bot seeks the hero where it stands when its roll says fire back, else runs away; disabled and enabled, it thinks again.
    [Fact]
    public void ABumpedBotSeeksTheHeroOrRunsAwayAndAReenabledBotThinksAgain() {
        Play(0, 1);
        BotBehavior bot = Player(1).GetComponent<BotBehavior>();
        // Forcing the roll to 0f chooses firing back. The target must equal the hero's position,
        // checked before any frame passes so the hero cannot have moved.
        BotField("randomChanceValue", 0f);
        bot.Bumped(Player(0).gameObject);
        Assert.Equal(Player(0).transform.position, BotField("target"));
        Engine.Step();
        BotField("randomChanceValue", 1f);
        bot.Bumped(Player(0).gameObject);
        Assert.Equal(BotState.RunningAway, BotField("state"));

        bot.enabled = false;
        Engine.Step();
        bot.enabled = true;
        // -1f is below anything the assert accepts, so Until passes only once the re-enabled bot
        // rolls a fresh chance of 0 or more.
        BotField("randomChanceValue", -1f);
        Until(() => (float)BotField("randomChanceValue") >= 0f, 120);
    }

    // A hero killed while stunned stays on the dead layer; a ShotVelocity pickup as the script has it speeds shots.
    [Fact]
    public void AHeroKilledWhileStunnedStaysDeadAndAShotVelocityPickupSpeedsShots() {
        Play(0, 2);
        // A hit with no amount stuns. Ten frames let the stun take hold before the killing hit
        // lands.
        Player(1).Hit(PlayerIndex.Player1);
        Engine.Run(10);
        Player(1).Hit(PlayerIndex.Player1, -Constants.PLAYER_HEALTH);
        // Ninety frames outlast the stun, so the Dead layer checked next cannot be undone when the
        // stun ends.
        Engine.Run(90);
        Assert.Equal(LayerMask.NameToLayer("Dead"), Player(1).bodyCollider.gameObject.layer);

        GameObject powerup = new GameObject("ShotVelocity");
        powerup.AddComponent<CircleCollider2D>().isTrigger = true;
        new GameObject("Particles").AddComponent<ParticleSystem>().transform.SetParent(powerup.transform);
        // The component is added last because AddComponent runs Awake at once, and by then the
        // trigger collider and the child particle system already exist.
        powerup.AddComponent<Powerup_ShotVelocity>();
        powerup.transform.position = Player(0).transform.position;
        Engine.Run(2);
        Assert.Equal(2f, Player(0).powerups.shotVelocity);
    }

    // A reflector that has no health of its own turns a shot back without an error.
    [Fact]
    public void AReflectorWithoutHealthTurnsAShotBack() {
        Play(0, 1);
        GameObject reflector = new GameObject("Reflector");
        reflector.layer = LayerMask.NameToLayer("Props");
        reflector.AddComponent<BoxCollider2D>();
        reflector.AddComponent<ShotReflection>();
        reflector.transform.position = Player(0).transform.position + new Vector3(2, 0, 0);
        int errors = 0;
        Application.LogCallback count = (condition, trace, type) => errors += type == LogType.Error ? 1 : 0;
        Application.logMessageReceived += count;
        Type("1 Fire", "wait 1");
        // Single throws unless exactly one projectile exists one frame after the single Fire.
        Projectile shot = DataManager.shared.ObjectsOfType<Projectile>().Single();
        Until(() => shot.wasReflected, 30);
        Type("wait 2");
        // Unhooked before the assert, so only errors logged during the shot and its reflection are
        // counted.
        Application.logMessageReceived -= count;

        Assert.Equal(0, errors);
    }

    // A fading shot killed before its fade starts is shot again from the pool unfaded.
    [Fact]
    public void AFadingShotKilledEarlyIsShotAgainUnfaded() {
        Play(0, 2);
        Type("1 Fire", "wait 1");
        Projectile shot = DataManager.shared.ObjectsOfType<Projectile>().Single();
        // Killing the shot returns it to the pool. The fade settings are then set on that pooled
        // instance, which the next Fire reuses, as the isActiveAndEnabled check confirms.
        shot.GetComponent<Mortality>().Kill();
        shot.fadesOut = true;
        shot.fadeOutDelayRange = new Vector2(1.5f, 1.5f);
        shot.fadeOutTime = 0.5f;
        Type("wait 60", "1 Fire", "wait 1");
        Assert.True(shot.isActiveAndEnabled);
        // This kill comes one frame after firing, well before the 1.5 s fade delay (90 frames), so
        // the fade never starts.
        shot.GetComponent<Mortality>().Kill();
        shot.fadesOut = false;
        Type("wait 60", "1 Fire", "wait 50");

        // Fifty frames after the next shot, its sprite must be fully opaque, with no fade left
        // over from the earlier settings.
        Assert.Equal(1f, shot.sprite.GetComponent<SpriteRenderer>().color.a);
    }

    // An always-on hidden indicator is dimmed under cover and bright again out of it.
    [Fact]
    public void AnAlwaysOnHiddenIndicatorIsBrightAgainOutOfCover() {
        Play(0, 1, planet: 1);
        PlayerController me = Player(0);
        me.hiddenIndicator.alwaysOn = true;
        Vector3 start = me.transform.position;
        me.SetPosition(UnityEngine.Object.FindObjectsOfType<Cover>().First().transform.position);
        Engine.Run(10);
        // Under cover the indicator is dimmed to alpha 0.5. Ten frames give that time to apply.
        Assert.Equal(0.5f, me.hiddenIndicator.spriteRenderer.color.a);
        me.SetPosition(start);
        Engine.Run(2);

        // Two frames after leaving cover, alpha must be back at 1 even with alwaysOn set.
        Assert.Equal(1f, me.hiddenIndicator.spriteRenderer.color.a);
    }

    [Fact]
    public void StartPausesAnOfflineRoundAndStartAgainResumesIt() {
        Play(0, 1);

        Type("1 Start", "wait 2");
        // Pausing stops game time completely by setting timeScale to 0, and resuming sets it back
        // to 1.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Match.pauseMenu.gameObject.activeInHierarchy);

        Type("1 Start", "wait 2");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Match.pauseMenu.gameObject.activeInHierarchy);
    }

    [Fact]
    public void TheReplayOfARoundIsExportedAsAGif() {
        string home = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", dataDir);
        Directory.CreateDirectory(Path.Combine(dataDir, "Documents"));
        try {
            Play(0, 1, 2);
            Player(1).Hit(PlayerIndex.Player1, -Constants.PLAYER_HEALTH);
            string replays = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Application.productName, "Replays");
            Assert.StartsWith(dataDir, replays);
            bool replaying = false;
            EventManager.shared.StartListening(new GameObject("Listener").transform, Notifications.ReplayStartedEvent, data => replaying = true);
            // The export is only tried once the replay has started, as signalled by
            // ReplayStartedEvent.
            Until(() => replaying, 600);

            Type("1 Start");
            Until(() => Directory.Exists(replays) && Directory.GetFiles(replays, "*.gif").Length > 0, 600);

            byte[] gif = File.ReadAllBytes(Directory.GetFiles(replays, "*.gif")[0]);
            // The first six bytes must form the GIF header, GIF87a or GIF89a.
            Assert.Matches("^GIF8[79]a", System.Text.Encoding.ASCII.GetString(gif, 0, 6));
        } finally {
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }

    [Fact]
    public void AChallengeWonIsRecordedSavedAndReadBack() {
        Play(0, 3, 1, true);
        // The key is the map's GUID plus "-botSkill-1", the same form used to read back saved
        // challenges further down.
        string key = GameState.shared.mapInfo.GUID + "-botSkill-1";

        for (int i = 1; i <= 3; i++) {
            // All three bots are killed, so the local player is left alone and wins the challenge.
            Player(i).Hit(PlayerIndex.Player1, -Constants.PLAYER_HEALTH);
        }
        Until(() => File.Exists(Path.Combine(dataDir, DataManager.challengeFile)), 300);
        Assert.True(DataManager.shared.challengeData[key].isComplete);

        // Resetting the engine and booting again discards the in-memory data, so challengeData
        // must be read back from the saved file. attempts of 1 shows the won attempt was counted
        // once.
        Engine.Reset();
        Scenes.Register();
        Boot();

        Assert.True(DataManager.shared.challengeData[key].isComplete);
        Assert.Equal(1, DataManager.shared.challengeData[key].attempts);
    }

    // A screen-space canvas sits away from the world's origin; the side labels close in on the centre label.
    [Fact]
    public void ABigMessagesSideLabelsLandOnItsCentreLabel() {
        Boot();
        Canvas canvas = new GameObject("Canvas").AddComponent<Canvas>();
        // Placing the canvas far from the world origin catches label motion that mixes world and
        // local coordinates.
        canvas.transform.position = new Vector3(320f, 180f, 0f);
        Transform message = UIManager.BigMessage("3", 1f, canvas).transform;
        Engine.Run(30);

        // After 30 frames, each side label must sit within 0.01 of the centre label in local
        // coordinates.
        Assert.True(Vector3.Distance(message.Find("Message").localPosition, message.Find("Message L").localPosition) < 0.01f);
        Assert.True(Vector3.Distance(message.Find("Message").localPosition, message.Find("Message R").localPosition) < 0.01f);
    }

    [Fact]
    public void AFlashEndsOnTheSpritesSharedMaterial() {
        SpriteRenderer sprite = new GameObject("Body").AddComponent<SpriteRenderer>();
        Material shared = new Material();
        sprite.sharedMaterial = shared;
        Flasher flasher = sprite.gameObject.AddComponent<Flasher>();
        sprite.gameObject.SetActive(false);
        sprite.gameObject.SetActive(true);
        // Each check uses reference equality, so the sprite must keep the very same shared
        // material: after being re-enabled, after a two-flash run, and after being disabled.
        Assert.Same(shared, sprite.sharedMaterial);

        flasher.Flash(2);
        Engine.Run(30);
        Assert.Same(shared, sprite.sharedMaterial);
        sprite.gameObject.SetActive(false);
        Assert.Same(shared, sprite.sharedMaterial);
    }

    [Fact]
    public void ACameraFollowingTwoPlayersKeepsItsDepth() {
        Play(0, 1);
        var camera = new GameObject("Camera");
        camera.transform.position = new Vector3(0f, 0f, -10f);
        camera.AddComponent<CameraEffects>().followsPlayers = true;
        Engine.Run(60);

        // The camera must stay at the depth it started with, -10, compared to 3 decimal places,
        // while it follows the players for 60 frames.
        Assert.Equal(-10f, camera.transform.position.z, 3);
    }

    // The rules end the match with no winner (a draw): the challenge is failed, its attempt saved.
    [Fact]
    public void AChallengeEndingInADrawIsShownFailedAndItsAttemptSaved() {
        Play(0, 3, 1, true);
        string key = GameState.shared.mapInfo.GUID + "-botSkill-1";

        // The private EndRound is called through reflection with true. Per the comment above, this
        // makes the rules end the match with no winner.
        typeof(GameModeRules).GetMethod("EndRound", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Match.rules, new object[] { true });

        Until(() => Texts().Contains("CHALLENGE FAILED"), 300);
        Until(() => File.Exists(Path.Combine(dataDir, DataManager.challengeFile)), 300);
        Assert.False(DataManager.shared.challengeData[key].isComplete);
        Assert.Equal(1, DataManager.shared.challengeData[key].attempts);
    }

    // In a match, joysticks go by themselves to the local players only.
    [Fact]
    public void InAMatchTheLocalPlayerTakesJoysticksAndTheBotNone() {
        Play(0, 1);

        // Player1, the local player, can be given joysticks automatically, while Player2, the bot,
        // is left out.
        Assert.False(ControllerManager.shared.PlayerForIndex(PlayerIndex.Player1).controllers.excludeFromControllerAutoAssignment);
        Assert.True(ControllerManager.shared.PlayerForIndex(PlayerIndex.Player2).controllers.excludeFromControllerAutoAssignment);
    }

    [Fact]
    public async Task ARandomMapOnAPlanetWithOneMapJustPlayedIsThatMap() {
        Boot();
        GameState state = GameState.shared;
        state.mods.randomPlanet = false;
        state.mods.selectedPlanetIndex = DataManager.shared.allPlanets.FindIndex(p => p.GUID == "planet-lava");
        // An index of -1 selects a random map, and lastMapInfo is set to the first map of the lava
        // planet.
        state.mods.selectedMapIndex = -1;
        state.lastMapInfo = Tools.GetMapsForPlanet(DataManager.shared.allPlanets[state.mods.selectedPlanetIndex])[0];

        Task choosing = Task.Run(() => state.UpdateMapInfo(true));
        // Running the choice on a pool thread and racing it against a five-second delay makes a
        // choice that never finishes fail the test instead of hanging it.
        Assert.Same(choosing, await Task.WhenAny(choosing, Task.Delay(5000)));
        Assert.Equal(state.lastMapInfo.GUID, state.mapInfo.GUID);
    }

    [Fact]
    public void APlayerJoiningIsNotGivenTheHeroThatTheFirstPlayerHolds() {
        Boot();
        GameState state = GameState.shared;
        NetManager.shared.ResetHost();
        Engine.Run(5);
        state.ResetPlayers();
        state.AddPlayer(PlayerIndex.Player1, SIGPlayerType.Local, NetManager.shared.GUIDForLocalConnection());
        state.SetNextCharacterForPlayerIndex(PlayerIndex.Player1);
        // Calling this twice moves player 1 off its first hero before the remote player joins.
        state.SetNextCharacterForPlayerIndex(PlayerIndex.Player1);

        state.AddPlayer(PlayerIndex.Player2, SIGPlayerType.Remote, "remote");

        // A reference comparison: the joining player must get a different CharacterInfo object.
        Assert.NotSame(state.players[0].characterInfo, state.players[1].characterInfo);
    }

    // A scene with no map container still tells the game its map loaded.
    [Fact]
    public void LoadingNoMapWhereThereIsNoMapContainerStillSaysTheMapLoaded() {
        Boot();
        MapInfo last = GameState.shared.lastMapInfo;
        bool loaded = false;
        EventManager.shared.StartListening(new GameObject("Listener").transform, Notifications.MapLoadedEvent, data => loaded = true);

        CommonSceneController common = new GameObject("Common").AddComponent<CommonSceneController>();
        // An empty array here means no objects are switched on after the load.
        common.postMapLoadedObjects = new GameObject[0];
        common.LoadMap();

        Until(() => loaded, 10);
        // The same MapInfo reference must remain, so loading no map left lastMapInfo untouched.
        Assert.Same(last, GameState.shared.lastMapInfo);
    }

    // A file that can't be read leaves the challenges as none done; a perfect run saved is read back as perfect.
    [Fact]
    public void SavedChallengeDataIsReadBackWithItsPerfectRunsAndAnUnreadableFileStartsAfresh() {
        // The directory is created so the unreadable file can be in place before Boot reads it.
        Directory.CreateDirectory(dataDir);
        File.WriteAllText(Path.Combine(dataDir, DataManager.challengeFile), "not challenge data");
        Boot();
        string key = DataManager.shared.allMaps[0].GUID + "-botSkill-1";
        // After the unreadable file, every challenge must start as not done.
        Assert.False(DataManager.shared.challengeData[key].isComplete);

        DataManager.shared.challengeData[key].perfect = true;
        DataManager.shared.SaveChallengeData();
        Engine.Reset();
        Scenes.Register();
        Boot();

        // perfect was set and saved before the restart, so reading it back here shows it went
        // through the file.
        Assert.True(DataManager.shared.challengeData[key].perfect);
    }

    // The results show only the players in the match: the panels of the empty places go without an error.
    [Fact]
    public void TheResultsOfAMatchAreShownWithoutAnErrorFromThePanelsOfEmptyPlaces() {
        var errors = new System.Collections.Generic.List<string>();
        Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
        Application.logMessageReceived += log;
        try {
            Play(0, 1, 1);
            Player(1).Hit(PlayerIndex.Player1, -Constants.PLAYER_HEALTH);
            for (int i = 0; i < 20 && !Texts().Contains("WINS!"); i++) {
                Type("1 Fire", "wait 120");
            }
        } finally {
            Application.logMessageReceived -= log;
        }

        Assert.Contains("WINS!", Texts());
        // Only errors mentioning InfoDetail or StatsDetail fail this test; other logged errors are
        // collected but ignored.
        Assert.DoesNotContain(errors, e => e.Contains("InfoDetail") || e.Contains("StatsDetail"));
    }
}
