using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.StandIn;
using Xunit;

// The outside libraries as the game's own scripts use them.
public class StandInTests : World {
    [Fact]
    public void APanelTransitionedOutSlidesAwayAndSwitchesOff() {
        var panel = new GameObject("Panel");
        var transitioner = panel.AddComponent<Transitioner>();
        transitioner.slideDistance = new Vector3(0f, 100f, 0f);
        transitioner.alphaRange = new Vector2(0f, 1f);
        transitioner.disableAfterOut = true;

        transitioner.Transition(false);
        Engine.Run(15);
        Assert.True(panel.activeSelf);
        Assert.InRange(panel.transform.localPosition.y, 1f, 99f);
        Engine.Run(20);

        Assert.False(panel.activeSelf);
        Assert.Equal(100f, panel.transform.localPosition.y, 3);
        Assert.Equal(0f, panel.GetComponent<CanvasGroup>().alpha, 3);
    }

    [Fact]
    public void AHeldButtonIsSeenAsHeldUntilItIsLetGo() {
        Boot();
        Rewired.StandIn.TypedInput.Hold(1, "Fire", 1f, 10);
        Engine.Step();
        Assert.True(ControllerManager.shared.WasPressedByAnyone("Fire"));
        Engine.Run(5);
        Assert.True(ControllerManager.shared.IsHeldByAnyone("Fire"));
        Assert.False(ControllerManager.shared.WasPressedByAnyone("Fire"));
        Engine.Run(6);
        Assert.False(ControllerManager.shared.IsHeldByAnyone("Fire"));
    }

    [Fact]
    public void AHostSpawnsAnObjectThatStartsOnTheServerAndTheClient() {
        Boot();
        NetManager.shared.StartupHost();
        Engine.Step();
        var marker = new GameObject("Error Marker");
        marker.AddComponent<SpriteRenderer>();
        marker.AddComponent<Flasher>();
        var errorMarker = marker.AddComponent<ErrorMarker>();
        errorMarker.Networkcolor = Color.red;

        NetworkServer.Spawn(marker);

        Assert.True(NetManager.shared.IsServer());
        Assert.True(errorMarker.isServer && errorMarker.isClient);
        Assert.Equal(Color.red, marker.GetComponent<SpriteRenderer>().color);
    }
}
