using System;
using System.IO;
using System.Linq;
using QUAMEBEX;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// A match: its rules, the player, the bots, the end of a round, and a whole match played through the menus.
public class MatchTests : World {
    static MatchSceneController Match { get { return MatchSceneController.shared; } }

    static string Scene { get { return SceneManager.GetActiveScene().name; } }

    // As the lobby leaves it: player 1 at the keyboard against bots on the first map; player 1 readies up.
    void Play(int mode, int bots, int modifier = 0, bool challenge = false) {
        UnityEngine.Random.InitState(1);
        Boot();
        GameState state = GameState.shared;
        state.mods.Reset();
        state.mods.selectedGameMode = mode;
        state.mods.ResetGameModeSpecifics(DataManager.shared.CurrentGameMode);
        if (modifier > 0) {
            state.mods.modifier = modifier;
        }
        state.mods.challengeMode = challenge;
        state.mods.numberOfBotsAllowed = bots;
        state.UpdateMapInfo();
        NetManager.shared.ResetHost();
        Engine.Run(5);
        state.ResetPlayers();
        for (int i = 0; i <= bots; i++) {
            state.AddPlayer((PlayerIndex)i, i == 0 ? SIGPlayerType.Local : SIGPlayerType.Bot, NetManager.shared.GUIDForLocalConnection());
        }
        SceneManager.LoadScene("MatchScene");
        Until(() => Match != null && Match.matchState == MatchState.ReadyingUp);
        Type("1 Fire");
        Until(() => Match.matchState == MatchState.RoundActive);
    }

    [Fact]
    public void AVersusMatchAgainstABotIsPlayedThroughTheMenusToItsWinnerAndBackToTheTitle() {
        UnityEngine.Random.InitState(2);
        Boot();
        Until(() => Scene == "TitleScene", 600);
        // Versus; mode, planet and map as they are; Left/Right on the rows: 1 round to win, 1 bot; continue
        Type("wait 30", "1 Submit", "wait 60", "1 Submit", "wait 20", "1 Submit", "wait 20", "1 Submit", "wait 20",
            "1 Left", "wait 5", "1 Left", "wait 5", "1 Submit", "wait 20", "1 Right", "wait 5", "1 Submit", "wait 20", "1 Submit");
        Until(() => Scene == "PlayerSetupScene", 120);
        Assert.Equal(1, GameState.shared.mods.modifier);
        Assert.Equal(1, GameState.shared.mods.numberOfBotsAllowed);
        Type("wait 30", "1 Submit", "wait 30", "1 Submit", "wait 30", "1 Start");
        Until(() => Scene == "MatchScene", 600);
        // Fire readies up, then skips each round's results as they are typed out
        for (int i = 0; i < 150 && !Texts().Contains("WINS!"); i++) {
            Type("1 Fire", "wait 120");
        }

        Assert.Equal(MatchState.MatchOver, Match.matchState);
        Assert.Contains(Match.rules.Winner().characterInfo.Title().ToUpper() + " WINS!", Texts());
        Type("wait 60", "1 Move Vertical -1", "wait 5", "1 Move Vertical -1", "wait 5", "1 Submit");
        Until(() => Scene == "AchievementsEarnedScene", 300);
        Until(() => Scene == "TitleScene", 900);
        Type("wait 30", "1 Move Vertical -1", "wait 5");
        Assert.Equal("Challenge", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
    }

    [Fact]
    public void AKillEndsTheRoundAndTheLastPlayerStandingScores() {
        Play(0, 1, 2);

        Player(1).Hit(PlayerIndex.Player1, -Constants.PLAYER_HEALTH);
        Engine.Step();

        Assert.Equal(MatchState.RoundOver, Match.matchState);
        Assert.Same(Player(0), Match.rules.Winner());
        Assert.Equal(1f, Player(0).score);
    }

    [Fact]
    public void ScoringToTheCapEndsTheMatch() {
        Play(1, 1);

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
        GameObject powerup = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Powerups/RunVelocity"), me.transform.position, Quaternion.identity);
        NetworkServer.Spawn(powerup);
        Engine.Run(2);
        Assert.Equal(2f, me.powerups.runVelocity);
        Assert.Equal(1, me.matchStats.matchPowerupsCollected);
        Assert.Empty(DataManager.shared.ObjectsOfType<Powerup>());
        Player(1).transform.position = powerup.transform.position;
        Engine.Run(2);
        Assert.Equal(1f, Player(1).powerups.runVelocity);
        Until(() => powerup == null, 15 * 60 + 30);

        me.Hit(PlayerIndex.Player2, -Constants.PLAYER_HEALTH);
        Until(() => !me.mortality.dead, 300);

        Assert.Equal(1f, me.powerups.runVelocity);
    }

    [Fact]
    public void ABotInAMatchWalksAndShoots() {
        Play(0, 1);
        PlayerController bot = Player(1);

        Until(() => bot.matchStats.matchSteps > 0 && bot.matchStats.matchShotsFired > 0);
    }

    [Fact]
    public void StartPausesAnOfflineRoundAndStartAgainResumesIt() {
        Play(0, 1);

        Type("1 Start", "wait 2");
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
            Until(() => replaying, 600);

            Type("1 Start");
            Until(() => Directory.Exists(replays) && Directory.GetFiles(replays, "*.gif").Length > 0, 600);

            byte[] gif = File.ReadAllBytes(Directory.GetFiles(replays, "*.gif")[0]);
            Assert.Matches("^GIF8[79]a", System.Text.Encoding.ASCII.GetString(gif, 0, 6));
        } finally {
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }

    [Fact]
    public void AChallengeWonIsRecordedSavedAndReadBack() {
        Play(0, 3, 1, true);
        string key = GameState.shared.mapInfo.GUID + "-botSkill-1";

        for (int i = 1; i <= 3; i++) {
            Player(i).Hit(PlayerIndex.Player1, -Constants.PLAYER_HEALTH);
        }
        Until(() => File.Exists(Path.Combine(dataDir, DataManager.challengeFile)), 300);
        Assert.True(DataManager.shared.challengeData[key].isComplete);

        Engine.Reset();
        Scenes.Register();
        Boot();

        Assert.True(DataManager.shared.challengeData[key].isComplete);
        Assert.Equal(1, DataManager.shared.challengeData[key].attempts);
    }

    // A file that can't be read leaves the challenges as none done; a perfect run saved is read back as perfect.
    [Fact]
    public void SavedChallengeDataIsReadBackWithItsPerfectRunsAndAnUnreadableFileStartsAfresh() {
        Directory.CreateDirectory(dataDir);
        File.WriteAllText(Path.Combine(dataDir, DataManager.challengeFile), "not challenge data");
        Boot();
        string key = DataManager.shared.allMaps[0].GUID + "-botSkill-1";
        Assert.False(DataManager.shared.challengeData[key].isComplete);

        DataManager.shared.challengeData[key].perfect = true;
        DataManager.shared.SaveChallengeData();
        Engine.Reset();
        Scenes.Register();
        Boot();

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
        Assert.DoesNotContain(errors, e => e.Contains("InfoDetail") || e.Contains("StatsDetail"));
    }
}
