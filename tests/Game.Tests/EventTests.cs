/*
 * Checks that notifications reach their handlers and that objects behave correctly across scene
 * loads. Each test calls Boot first. Listeners register through
 * EventManager.shared.StartListening, keyed by a listener transform and a notification, and are
 * called when TriggerEvent fires that notification. The scene tests look at what a load leaves
 * behind: which objects still exist, and which handlers are still attached to SceneManager's
 * private sceneLoaded delegate, read through reflection.
 */
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

public class EventTests : World {
    [Fact]
    public void ATriggeredNotificationReachesItsListener() {
        Boot();
        var listener = new GameObject("Listener").transform;
        Hashtable heard = null;
        EventManager.shared.StartListening(listener, Notifications.GamePausedEvent, data => heard = data);

        // The Hashtable goes to the handler as the data argument, so the assert reads back the
        // "player" entry, 2.
        EventManager.shared.TriggerEvent(Notifications.GamePausedEvent, new Hashtable { { "player", 2 } });

        Assert.Equal(2, heard["player"]);
    }

    [Fact]
    public void TwoHandlersOfOneListenerForOneNotificationBothHearIt() {
        Boot();
        var listener = new GameObject("Listener").transform;
        int heard = 0;
        EventManager.shared.StartListening(listener, Notifications.GamePausedEvent, data => heard += 1);
        // The result 11 is 1 + 10, which shows that each handler ran exactly once. If the second
        // handler had replaced the first, the result would be 10.
        EventManager.shared.StartListening(listener, Notifications.GamePausedEvent, data => heard += 10);

        EventManager.shared.TriggerEvent(Notifications.GamePausedEvent);

        Assert.Equal(11, heard);
    }

    // An object that destroys itself on a scene load is let go: no later load calls it.
    [Fact]
    public void AnObjectDestroyedByItsSceneLoadActionHearsNoLaterLoad() {
        Boot();
        var actions = new GameObject("Gone");
        // DontDestroyOnLoad keeps the scene change itself from removing the object, so if it is
        // gone afterwards, its own Destroy action removed it.
        UnityEngine.Object.DontDestroyOnLoad(actions);
        EventActions gone = actions.AddComponent<EventActions>();
        gone.onLevelLoad = EventActions.EventAction.Destroy;

        Load("TitleScene");

        var loaded = (System.Delegate)typeof(SceneManager).GetField("sceneLoaded", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // A destroyed Unity object converts to false, so this passes only if the object was
        // destroyed.
        Assert.False(actions);
        // The cast to object makes this a plain reference comparison rather than Unity's
        // overloaded equality on a destroyed component.
        Assert.DoesNotContain(loaded.GetInvocationList(), handler => handler.Target == (object)gone);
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
        // The shared EventManager still sits on the first Managers object, so the tagged copy
        // built by the Second scene did not replace it.
        Assert.Same(managers, EventManager.shared.gameObject);
        Assert.Null(GameObject.Find("Managers copy"));
    }
}
