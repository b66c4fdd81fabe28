using System;
using System.IO;
using System.Linq;
using QUAMEBEX;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty world with its own data folder, and boot's scenes registered.
public abstract class World : IDisposable {
    /// <summary>
    /// A fresh folder for each test instance, so saved files never carry over.
    /// </summary>
    protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected World() {
        Engine.Reset();
        // Set before any scene loads, so everything booted here reads and writes this test's
        // folder.
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
        Scenes.Register();
    }

    // The boot scene, as the player starts it: the persistent managers are up.
    protected void Boot() {
        SceneManager.LoadScene(0);
        Engine.Step();
    }

    // Typed commands, as boot takes them from standard input.
    protected static void Type(params string[] lines) {
        foreach (string line in lines) {
            Program.Command(line);
        }
    }

    // Frames run until done holds, at most that many.
    protected static void Until(Func<bool> done, int frames = 1200) {
        for (int i = 0; i < frames && !done(); i++) {
            Engine.Step();
        }
        // Fails if the frames ran out before done held.
        Assert.True(done());
    }

    // As the lobby leaves it: player 1 at the keyboard against bots on the planet's map; player 1 readies up.
    protected void Play(int mode, int bots, int modifier = 0, bool challenge = false, int planet = 0, int map = 0) {
        // A fixed seed set before boot, so random draws repeat from run to run.
        UnityEngine.Random.InitState(1);
        Boot();
        GameState state = GameState.shared;
        state.mods.Reset();
        state.mods.selectedGameMode = mode;
        // Called after selectedGameMode is set, so the specifics come from the chosen mode.
        state.mods.ResetGameModeSpecifics(DataManager.shared.CurrentGameMode);
        if (modifier > 0) {
            state.mods.modifier = modifier;
        }
        state.mods.challengeMode = challenge;
        state.mods.numberOfBotsAllowed = bots;
        state.mods.selectedPlanetIndex = planet;
        state.mods.selectedMapIndex = map;
        state.UpdateMapInfo();
        NetManager.shared.ResetHost();
        Engine.Run(5);
        state.ResetPlayers();
        // Runs to bots inclusive, so bots + 1 players: bots = 3 gives player 1 plus three bots.
        for (int i = 0; i <= bots; i++) {
            state.AddPlayer((PlayerIndex)i, i == 0 ? SIGPlayerType.Local : SIGPlayerType.Bot, NetManager.shared.GUIDForLocalConnection());
        }
        StartMatch();
    }

    protected static void StartMatch() {
        SceneManager.LoadScene("MatchScene");
        // shared is checked first, since it can be null until the match scene is up.
        Until(() => MatchSceneController.shared != null && MatchSceneController.shared.matchState == MatchState.ReadyingUp);
        Type("1 Fire");
        Until(() => MatchSceneController.shared.matchState == MatchState.RoundActive);
    }

    protected static PlayerController Player(int index) {
        return GameState.shared.players[index].playerController;
    }

    protected static string Texts() {
        // Only active, enabled texts, so hidden labels never match.
        return string.Join("\n", UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => t.isActiveAndEnabled).Select(t => t.text));
    }

    protected static void Load(string scene, int frames = 2) {
        SceneManager.LoadScene(scene);
        Engine.Run(frames);
    }

    public void Dispose() {
        Engine.Reset();
        // The folder exists only if something was written.
        if (Directory.Exists(dataDir)) {
            Directory.Delete(dataDir, true);
        }
    }
}
