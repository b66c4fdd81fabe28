/*
 * Runs one configured action on this object each time a scene finishes loading: activate,
 * deactivate or destroy it. The handler is added to the static SceneManager.sceneLoaded in Awake
 * and removed in OnDestroy, so a destroyed instance is not left subscribed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EventActions : MonoBehaviour
{
    public enum EventAction
    {
        None,
        Activate,             // Activates the game object
        Deactivate,           // Deactivates the game object
        Destroy               // Destroys the game object
    }

    /// <summary>
    /// Applied on every scene load, additive loads included, because the load mode is ignored.
    /// </summary>
    public EventAction onLevelLoad = EventAction.None;

    void Awake()
    {
        SceneManager.sceneLoaded += SceneLoaded;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= SceneLoaded;
    }

    void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        PerformAction(onLevelLoad);
    }

    // Performs an EventAction when requested
    void PerformAction(EventAction eventAction)
    {
        // A deactivated object stays subscribed, since only OnDestroy unsubscribes, so Activate
        // can bring it back on a later load.
        switch (eventAction)
        {
            case EventAction.None:
            break;
            case EventAction.Activate:
            gameObject.SetActive(true);
            break;
            case EventAction.Deactivate:
            gameObject.SetActive(false);
            break;
            case EventAction.Destroy:
            Destroy(gameObject);
            break;
        }
    }
}
