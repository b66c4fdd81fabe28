/*
 * On a map reset, activates, deactivates or destroys its own GameObject according to
 * postResetAction; any other value does nothing.
 */
using UnityEngine;
using System.Collections;

public class MapResetActions : MonoBehaviour
{
  public PostResetAction postResetAction;

  void Awake()
  {
    EventManager.shared.StartListening(this, Notifications.MapResetEvent, MapResetEvent);
  }

  public void MapResetEvent(Hashtable data)
  {
    switch (postResetAction)
    {
      case PostResetAction.ShouldActivate:
        gameObject.SetActive(true);
        break;

      case PostResetAction.ShouldDeactivate:
        gameObject.SetActive(false);
        break;

      case PostResetAction.ShouldDestroy:
        Destroy(gameObject);
        break;

      default:
        return;
    }
  }
}
