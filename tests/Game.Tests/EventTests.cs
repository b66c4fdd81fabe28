using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

public class EventTests : World {
    [Fact]
    public void ATriggeredNotificationReachesItsListener() {
        SceneManager.LoadScene(0);
        Engine.Step();
        var listener = new GameObject("Listener").transform;
        Hashtable heard = null;
        EventManager.shared.StartListening(listener, Notifications.GamePausedEvent, data => heard = data);

        EventManager.shared.TriggerEvent(Notifications.GamePausedEvent, new Hashtable { { "player", 2 } });

        Assert.Equal(2, heard["player"]);
    }
}
