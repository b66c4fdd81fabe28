/*
 * Spawns a flock of Bird objects around an invisible marker and moves the flock when it is
 * disturbed. A trigger contact from a projectile, or from a player without silent steps, picks a
 * random new waypoint. The server throttles that waypoint and broadcasts it by client RPC. Each
 * peer then plays the flutter sound, moves the marker and sends every bird to a fresh offset. A
 * map reset sends the flock home the same way.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using DG.Tweening;
using UnityEngine.Scripting;

public class Birds : NetworkBehaviour
{
    public float randomSpread = 1.5f;
    public int birdsInFlock;
    public AudioEvent flutterAudio;
    public GameObject birdPrefab;

    public Vector3 flockWaypoint { get; private set; }
    float flockLastWaypointTime;
    List<Bird> flockBirds = new List<Bird>();

    Vector3 homePosition;

    private void Awake()
    {
        homePosition = transform.position;
        // The clear tint hides the marker sprite, so only the spawned birds are seen.
        GetComponent<SpriteRenderer>().color = Color.clear;

        EventManager.shared.StartListening(this, Notifications.MapResetEvent, MapResetEvent);
    }

    private void Start()
    {
        if (CommonSceneController.shared != null)
        {
            transform.parent = GameObject.Find("Map Container").transform;
        }

        flockLastWaypointTime = Time.time;
        flockWaypoint = transform.position;
        // Each bird gets a 0.75–1.0 scale on x and y and a random facing. Its flock reference is
        // set before UpdateLocalWaypoint reads the spread.
        for (int i = 0; i < birdsInFlock; i++)
        {
            Bird bird = Instantiate(birdPrefab).GetComponent<Bird>();
            float scaleFactor = (0.75f + Random.value * 0.25f);
            bird.transform.localScale = new Vector3(bird.transform.localScale.x * scaleFactor, bird.transform.localScale.y * scaleFactor, bird.transform.localScale.z);
            if (Random.value < 0.5f)
            {
                bird.transform.eulerAngles = new Vector3(0f, 180f, 0f);
            }
            bird.flock = this;
            flockBirds.Add(bird);
            bird.UpdateLocalWaypoint(true);
        }
    }

    void MapResetEvent(Hashtable data)
    {
        SetNewFlockWaypoint(homePosition);
    }

    bool IsFlying()
    {
        if (flockBirds.Where(bird => bird.isFlying).Count() > 0)
        {
            return true;
        }

        return false;
    }

    void SetNewFlockWaypoint(Vector3 newWaypoint)
    {
        if (NetManager.shared.IsServer())
        {
            // Requests that come within 1 second of the last waypoint change are dropped.
            if (Time.time - flockLastWaypointTime < 1f)
            {
                return;
            }

            flockLastWaypointTime = Time.time;
            newWaypoint = newWaypoint.Round();

            RpcSetNewFlockWaypoint(newWaypoint);
            DoSetNewFlockWaypoint(newWaypoint);
        }
    }

    [ClientRpc]
    void RpcSetNewFlockWaypoint(Vector3 newWaypoint)
    {
        // The server already applied the waypoint in SetNewFlockWaypoint, so the RPC body does
        // nothing there.
        if (!NetManager.shared.IsServer())
        {
            DoSetNewFlockWaypoint(newWaypoint);
        }
    }

    void DoSetNewFlockWaypoint(Vector3 newWaypoint)
    {
        // The sound plays halfway between the old and new waypoints, so (0,0) to (4,2) plays at
        // (2,1).
        AudioManager.Play(flutterAudio, Vector3.Lerp(flockWaypoint, newWaypoint, 0.5f));

        flockLastWaypointTime = Time.time;
        flockWaypoint = newWaypoint;
        transform.position = flockWaypoint;

        for (int i = 0; i < flockBirds.Count(); i++)
        {
            flockBirds[i].UpdateLocalWaypoint(false);
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        // Contacts are ignored while any bird is still flying, so the flock scatters only once per
        // landing.
        if (IsFlying())
        {
            return;
        }

        if (other.gameObject.CompareTag(Constants.Tag_Projectile))
        {
            Scatter(null);
            return;
        }

        PlayerController playerController = other.GetComponentInParent<PlayerController>();
        if (playerController != null && !playerController.powerups.silentSteps)
        {
            Scatter(playerController);
            return;
        }
    }

    void Scatter(PlayerController playerController)
    {
        // The waypoint is drawn from [-5, 5) on x and y in world space, keeping the current z.
        Vector3 newWaypoint = new Vector3(Random.value * 10f - 5f, Random.value * 10f - 5f, flockWaypoint.z);
        SetNewFlockWaypoint(newWaypoint);

        Tools.CauseDisturbance(transform.position, QUAMEBEX.QUAMEBEXDisturbanceType.Bump, playerController);
    }
}
