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

    [Fact]
    public void ABodyEnteringAStagedTriggerRaisesItsEvent() {
        Boot();
        var staged = new GameObject("Staged");
        staged.SetActive(false);
        var trigger = staged.AddComponent<BoxCollider2D>();
        trigger.isTrigger = true;
        var stage = staged.AddComponent<StagedCollision>();
        stage.thisCollider = trigger;
        stage.blockedBy = new StagedCollision[0];
        stage.stage = 0;
        staged.SetActive(true);
        Hashtable heard = null;
        EventManager.shared.StartListening(staged.transform, Notifications.StagedTriggerEvent, data => heard = data);
        var body = new GameObject("Body");
        body.AddComponent<Rigidbody2D>();
        body.AddComponent<CircleCollider2D>();

        Engine.Run(2);

        Assert.Same(stage, heard["stagedCollision"]);
        Assert.Same(body.GetComponent<CircleCollider2D>(), heard["collider2D"]);
    }
}
