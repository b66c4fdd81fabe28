using System.Collections;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class EventTests : World {
    [Fact]
    public void ATriggeredNotificationReachesItsListener() {
        Boot();
        var listener = new GameObject("Listener").transform;
        Hashtable heard = null;
        EventManager.shared.StartListening(listener, Notifications.GamePausedEvent, data => heard = data);

        EventManager.shared.TriggerEvent(Notifications.GamePausedEvent, new Hashtable { { "player", 2 } });

        Assert.Equal(2, heard["player"]);
    }

    [Fact]
    public void TheManagersOutliveASceneLoadAndALaterCopyOfThemDies() {
        Boot();
        GameObject managers = GameObject.Find("Managers");
        Engine.RegisterScene("Second", () => {
            new GameObject("UI Camera") { tag = "UI Camera" }.AddComponent<Camera>();
            new GameObject("Managers copy") { tag = Constants.Tag_Managers }.AddComponent<Persistence>();
        });

        Load("Second");

        Assert.True(managers);
        Assert.Same(managers, EventManager.shared.gameObject);
        Assert.Null(GameObject.Find("Managers copy"));
    }
}
