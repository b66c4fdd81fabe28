using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// The menus, played through boot's typed commands as a person would.
public class MenuTests : World {
    static string Active { get { return SceneManager.GetActiveScene().name; } }

    static void RunUntil(string scene, int frames = 900) {
        for (int i = 0; i < frames && Active != scene; i++) {
            Engine.Step();
        }
        // These frames let the scene's start-up build its UI and set the selection before anything
        // asserts or types.
        Engine.Run(30);
        Assert.Equal(scene, Active);
    }

    // The title's item that many places below the first, opened.
    void Open(int downs, string scene) {
        Boot();
        RunUntil("TitleScene");
        for (int i = 0; i < downs; i++) {
            // One downward move per item. The wait parts consecutive moves.
            Type("1 Move Vertical -1 1", "wait 1");
        }
        Type("1 Submit");
        RunUntil(scene, 120);
    }

    // As if the player had moved the selection there, then pressed Submit.
    static void Press(string path) {
        // Setting the selection skips navigation; the wait gives the press time to act.
        EventSystem.current.SetSelectedGameObject(GameObject.Find(path));
        Type("1 Submit", "wait 20");
    }

    [Fact]
    public void TheStartGoesThroughLoadingToTheTitle() {
        Boot();
        Assert.Contains("expires on", Texts());
        RunUntil("LoadingScene", 400);
        RunUntil("TitleScene");

        Assert.Contains("VERSUS", Texts());
        Assert.Equal("Versus", EventSystem.current.currentSelectedGameObject.name);
    }

    [Fact]
    public void OptionsChangedAreSavedAndReadBack() {
        Open(7, "OptionsScene");
        // The first row is Fullscreen; Submit flips it to the False that the file must hold.
        Type("1 Submit", "wait 5");
        Press("Menu/Bloom");
        Type("1 Cancel", "wait 5");
        RunUntil("TitleScene", 200);

        // The file is read only after Cancel has taken the screen back to the title.
        string saved = File.ReadAllText(Path.Combine(dataDir, "preferences.txt"));
        Assert.Contains("fullscreen=False", saved);
        Assert.Contains("bloom=False", saved);
        // Reading back through PreferencesManager checks the stored value as well as the file
        // text.
        Assert.False(PreferencesManager.GetBool(PreferencesManager.fullscreen));
    }

    // Left/Right on a row press its arrows and keep the selection; Up/Down go row to row, never to an arrow.
    [Fact]
    public void AnOptionRowsValueChangesWithLeftAndRightAndTheSelectionStays() {
        Open(7, "OptionsScene");
        // Two Rights and a Left leave the value one step right of where it started, shown as 3x.
        Type("1 Submit", "wait 5", "1 Down", "wait 5", "1 Right", "wait 5", "1 Right", "wait 5", "1 Left", "wait 5");

        Assert.Equal("Resolution", EventSystem.current.currentSelectedGameObject.name);
        Assert.Equal("3x", GameObject.Find("Menu/Resolution/Resolution Value").GetComponent<Text>().text);
        Type("1 Up", "wait 5");
        Assert.Equal("Fullscreen", EventSystem.current.currentSelectedGameObject.name);
    }

    [Fact]
    public void AKeyPressedForAnActionIsMappedAndSaved() {
        Open(7, "OptionsScene");
        Press("Menu/Keyboard Layouts");
        Press("Keyboard Layouts/P1/Up");
        Type("key Alpha1", "wait 10");
        Press("Keyboard Layouts/Save");

        Assert.Contains("Alpha1", File.ReadAllText(Path.Combine(dataDir, "keyboardLayout_9002_0.xml")));
    }

    [Theory]
    [InlineData(4, "HeroProfilesScene", "DASH")]
    [InlineData(5, "FieldGuideScene", "Blizzard")]
    [InlineData(6, "ProgressScene", "First Blood")]
    [InlineData(8, "ChangelogScene", "full changelog")]
    [InlineData(9, "CreditsScene", "Sombr Studio")]
    public void EachExtraScreenShowsItsContentAndCancelGoesBack(int downs, string scene, string shown) {
        Open(downs, scene);
        Engine.Run(300);
        Assert.Contains(shown, Texts());

        // Both the Escape key and Cancel are sent, so a screen that answers either one goes back.
        Type("key Escape", "1 Cancel", "wait 5");
        RunUntil("TitleScene", 200);
    }

    [Fact]
    public void LeavingTheLobbyWithAPlayerInIsConfirmedInADialogThatHoldsTheSelectionAndTheLobby() {
        Open(0, "MatchSetupScene");
        Type("1 Submit", "wait 20", "1 Submit", "wait 20", "1 Submit", "wait 20", "1 Submit", "wait 20", "1 Submit", "wait 20", "1 Submit");
        RunUntil("PlayerSetupScene", 120);
        // Submit joins player 1 and Escape opens the dialog. Two Lefts and an Up must still end on
        // OK, inside the dialog.
        Type("1 Submit", "wait 30", "key Escape", "wait 30", "1 Left", "wait 5", "1 Left", "wait 5", "1 Up", "wait 5");

        Assert.Equal("OK", EventSystem.current.currentSelectedGameObject.name);
        // The title still shows player 1's choice, so the lobby kept the player while the dialog
        // was open.
        Assert.Equal("RANDOM", GameObject.Find("Selectors/Player 1/Title").GetComponent<Text>().text);
        Type("1 Submit");
        RunUntil("MatchSetupScene", 200);
        // One Cancel for each of the six Submits that led through match setup.
        for (int i = 0; i < 6; i++) {
            Type("1 Cancel", "wait 20");
        }
        RunUntil("TitleScene", 200);
        Type("1 Move Vertical -1", "wait 5");
        Assert.Equal("Challenge", EventSystem.current.currentSelectedGameObject.name);
    }

    [Fact]
    public void AJoinCodeWithNoMatchBehindItIsAnsweredWithNoMatch() {
        Open(2, "JoinScene");
        Type("1 Submit", "wait 30");
        foreach (char digit in "103123456") {
            Type("key Alpha" + digit, "wait 2");
        }
        Type("1 Submit", "wait 240");

        // The nine digits, typed one key at a time, are shown grouped in threes.
        Assert.Contains("103-123-456", Texts());
        Assert.Contains("No match found", Texts());
    }

    // A direct-IP join to 127.0.0.1 reaches the game's own host in its lobby (its Versus lobby, hosting for direct IP);
    // the host's connection check lets it in while places are free and answers "full" once the players took all four.
    [Theory]
    [InlineData(1, true)]
    [InlineData(4, false)]
    public void ADirectIPJoinToTheLobbyPassesTheConnectionCheckUntilThePlacesAreTaken(int players, bool passes) {
        Open(0, "MatchSetupScene");
        for (int i = 0; i < 6; i++) {
            Type("1 Submit", "wait 20");
        }
        RunUntil("PlayerSetupScene", 120);
        // Each player presses Submit on its own input. With 4, every place is taken.
        for (int i = 1; i <= players; i++) {
            Type(i + " Submit", "wait 20");
        }

        // This is a loopback address, so this game joins its own lobby.
        NetManager.shared.JoinIPMatch("127.0.0.1");
        Engine.Run(120);

        Assert.Equal(passes ? NetManagerStatus.Connected : NetManagerStatus.Disconnected, NetManager.shared.status);
        Assert.Equal(!passes, Texts().Contains("That match has no free slots."));
    }

    // The matchmaker's Photon client drops before it connects (in the BEST region too, which then never finds one):
    // creating a match reports its failure, and a listing ends Failed.
    [Theory]
    [InlineData("BEST")]
    [InlineData("EU")]
    public void AMatchMakerThatCannotConnectFailsTheMatchCreationAndTheListing(string region) {
        Boot();
        RunUntil("TitleScene");
        PreferencesManager.SetString(PreferencesManager.netRegion, region);
        bool failed = false;
        // The listener is added before CreateMatch, so a failure raised during the call is not
        // missed.
        EventManager.shared.StartListening(NetManager.shared, Notifications.NetMatchCreationFailedEvent, data => failed = true);
        NetManager.shared.remoteSlots = 1;
        NetManager.shared.CreateMatch(GameState.shared.mods);
        // The drop comes right after the request, before the client can connect.
        NetManager.shared.matchMaker.client.Disconnect();
        Until(() => failed, 60);

        NetManager.shared.ListMatches();
        NetManager.shared.matchMaker.client.Disconnect();
        Until(() => NetManager.shared.status == NetManagerStatus.Failed, 60);
    }

    // UNet logs a disconnect error without its connection; the lobby takes it as a disconnect and keeps its player.
    [Fact]
    public void ADisconnectErrorLoggedInTheLobbyIsTakenAsADisconnect() {
        Open(0, "MatchSetupScene");
        for (int i = 0; i < 6; i++) {
            Type("1 Submit", "wait 20");
        }
        RunUntil("PlayerSetupScene", 120);
        Type("1 Submit", "wait 20");

        Debug.LogError("OnDisconnectError error: 6");
        Engine.Run(10);
        // The player who joined is still the only one.
        Assert.Single(GameState.shared.players);
    }

    // A LAN search restarted, or a broadcast started, before the last search's time is up runs on past that time.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ALANSearchOrBroadcastStartedBeforeTheLastSearchEndsRunsOn(bool host) {
        Boot();
        NetDiscovery discovery = NetManager.shared.discovery;
        discovery.StartListening(3f);
        Engine.Run(120);
        if (host) {
            discovery.StopDiscovery();
            discovery.StartBroadcasting("jc=IH Public|gm=0|pi=0|mi=0|v=1");
        } else {
            discovery.StartListening(3f);
        }
        Engine.Run(120);
        Assert.True(discovery.running);
    }

    // A join code search cancelled while the matchmaker gets ready stays cancelled when the next search starts.
    [Fact]
    public void AJoinCancelledWhileTheMatchMakerGetsReadyStaysCancelled() {
        Boot();
        RunUntil("TitleScene");
        bool failed = false;
        EventManager.shared.StartListening(NetManager.shared, Notifications.NetClientErrorEvent, data => failed = true);
        NetManager.shared.JoinMatch("103123456");
        // A few frames in, so the cancel lands while the matchmaker is still getting ready.
        Engine.Run(10);
        NetManager.shared.CancelJoinMatch();
        NetManager.shared.ListMatches();
        Engine.Run(180);
        Assert.False(failed);
        Assert.Equal(NetManagerStatus.FetchedAll, NetManager.shared.status);
    }

    // A public join in a chosen mode finds no private match of that mode (another host's, in the matchmaker's list).
    [Fact]
    public void APublicJoinInAModeLeavesAPrivateMatchOfThatModeAlone() {
        Boot();
        RunUntil("TitleScene");
        // The other host's match carries a join code and this build's version, so only its being
        // private can keep the public join from finding it.
        new GameObject("Other host").AddComponent<UnityEngine.Networking.Match.NetworkMatch>().CreateMatch("jc=103123456|gm=0|pi=0|mi=0|v=" + Version.Number(), 2, true, "", "", "", 0, Version.Number(), (s, e, info) => { });
        NetManager.shared.JoinMatch(string.Empty, 0);
        Engine.Run(180);
        Assert.Equal(NetManagerStatus.NotFound, NetManager.shared.status);
    }

    // Half volume is -6 dB; ten steps down from full leave a speck above zero, held at the mixer's -80 dB.
    [Fact]
    public void TheEffectsVolumeGoesToTheMixerInDecibels() {
        Boot();
        float volume = 1f;
        for (int i = 0; i < 10; i++) {
            volume -= 0.1f;
        }

        // 20 × log10(0.5) ≈ -6.02.
        Assert.Equal(-6.02f, AudioManager.shared.LinearToDecibels(0.5f), 2);
        Assert.Equal(-80f, AudioManager.shared.LinearToDecibels(volume));
    }

    // As after a mouse click on empty space: nothing is selected, and the screen still answers Cancel.
    [Fact]
    public void WithNothingSelectedTheOptionsStillGoBackOnCancel() {
        Open(7, "OptionsScene");
        EventSystem.current.SetSelectedGameObject(null);
        Type("1 Cancel", "wait 5");
        RunUntil("TitleScene", 200);
    }

    // Player 1's layout file lost: it is written again alone, and player 2's saved keys stay.
    [Fact]
    public void AMissingLayoutFileIsWrittenAgainAndTheOtherPlayersSavedKeysStay() {
        Boot();
        string first = Path.Combine(dataDir, "keyboardLayout_9002_0.xml"), second = Path.Combine(dataDir, "keyboardLayout_9002_1.xml");
        // Player 2's file is marked before player 1's is deleted, so rewriting every layout with
        // defaults would lose the mark and fail the last check.
        File.WriteAllText(second, File.ReadAllText(second).Replace("key=\"I\"", "key=\"Alpha1\""));
        File.Delete(first);
        // This is the constructor's order again. The reset world needs boot's scenes registered
        // before it boots a second time.
        Engine.Reset();
        Scenes.Register();
        Boot();

        Assert.True(File.Exists(first));
        Assert.Contains("Alpha1", File.ReadAllText(second));
    }
}
