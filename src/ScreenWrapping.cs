using System.Collections;
using UnityEngine;

// allows an object to wrap around the screen

public class ScreenWrapping : MonoBehaviour
{
    private Vector3 wrapOffset = Vector3.zero;

    public float immediateBuffer = 1f;
    public bool startOutsideHorizontally;
    public bool startOutsideVertically;
    public bool wrapImmediately;

    private MapInfo mapInfo = null;
    private Vector3 originalPosition;
    private int direction;

    private void OnEnable()
    {
        // Captured on each enable; the start offset is applied from this position.
        originalPosition = transform.position;
        
        EventManager.shared.StartListening(this, Notifications.MapLoadedEvent, MapLoadedEvent);
        
        // map may have already been loaded before this script is activated; force a setup in this case
        var mapContainer = GameObject.Find("Map Container");
        // Expects a MapInformation component on the object named "Map Container".
        if (mapContainer != null) InitializeBasedOnMap(mapContainer.GetComponent<MapInformation>().mapInfo);
    }

    public void MapLoadedEvent(Hashtable data)
    {
        // we've already been wrapping; keep everything as it was
        if (mapInfo != null) return;

        InitializeBasedOnMap((MapInfo) data["mapInfo"]);
    }

    private void InitializeBasedOnMap(MapInfo newMapInfo)
    {
        mapInfo = newMapInfo;
        // One full map width or height away puts the object outside the map at the start.
        transform.position = originalPosition + new Vector3(startOutsideHorizontally ? mapInfo.width : 0,
            startOutsideVertically ? mapInfo.height : 0, 0);
    }

    private void FixedUpdate()
    {
        if (mapInfo == null) return;

        wrapOffset = Vector3.zero;
        var didWrap = false;
        
        // if wrapping occurs immediately, the object is moved from its (x,y) to the opposite (x,y) of the map
        if (wrapImmediately)
        {
            // Threshold is half the map plus the buffer. With width 20 and buffer 1, x=12 gets an
            // offset of -24+1=-23, landing at -11, which is not past the threshold, so it doesn't
            // wrap back.
            if (Mathf.Abs(transform.position.x) > mapInfo.width / 2 + immediateBuffer)
            {
                direction = transform.position.x < 0 ? -1 : 1;
                wrapOffset.x = (-2 * transform.position.x) + (direction * immediateBuffer);
                didWrap = true;
            }
            if (Mathf.Abs(transform.position.y) > mapInfo.height / 2 + immediateBuffer)
            {
                direction = transform.position.y < 0 ? -1 : 1;
                wrapOffset.y = (-2 * transform.position.y) + (direction * immediateBuffer);
                didWrap = true;
            }
            
            // This branch moves world position.
            transform.position += wrapOffset;

            // don't bother notifying if we didn't wrap on either axis
            if (didWrap) PostWrappedNotification();
            return;
        }

        // if wrapping happens gradually: if the object is 1.5x larger than the map,
        // it gets moved back by 2x the map width (or height), which results in the
        // object coming back in from the other edge by 0.5x its size.

        // if you imagine the object as a circle, it never appears any different to the player
        // it will only appear to be teleported if the player is standing close to the point at which it does so
        if (Mathf.Abs(transform.position.x) > mapInfo.width + (mapInfo.width / 2))
        {
            direction = transform.position.x > 0 ? -1 : 1;
            wrapOffset.x = direction * 2 * mapInfo.width;
            didWrap = true;
        }
        
        if (Mathf.Abs(transform.position.y) > mapInfo.height + (mapInfo.height / 2))
        {
            direction = transform.position.y > 0 ? -1 : 1;
            wrapOffset.y = direction * 2 * mapInfo.height;
            didWrap = true;
        }

        // This branch moves local position.
        transform.localPosition += wrapOffset;
        
        if (didWrap) PostWrappedNotification();
    }

    private void PostWrappedNotification()
    {
        EventManager.shared.TriggerEvent(Notifications.ObjectScreenWrappedEvent, new Hashtable {{"screenWrapping", this}});
    }
}
