/*
 * Freezes a player struck by the parent projectile. On collision with a player-tagged object, it
 * freezes the player's controller, snaps the player onto the projectile's line of travel and
 * raises a hit event. A ghost player instead gets a Hit call, and handling stops there. On the
 * server, a frozen-player object is then created and network-spawned, unless the player is outside
 * the map or already has one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using DG.Tweening;

public class FreezesPlayer : MonoBehaviour
{
    public GameObject frozenPlayerPrefab = null;
    private Projectile projectile = null;

	void Awake()
	{
        projectile = GetComponentInParent<Projectile>();
    }

    /// <summary>
    /// True when the player is outside the map (tested only if a scene controller exists) or a
    /// FrozenPlayer owned by this controller already exists; either case blocks the freeze.
    /// </summary>
    private bool AlreadyFrozen(PlayerController playerController)
    {
        // Outside map?
        if (CommonSceneController.shared != null)
        {
            if (!CommonSceneController.shared.mapInformation.InsideMap(playerController.transform.position))
            {
                return true;
            }
        }

        // Already in list?
        List<FrozenPlayer> frozenPlayers = DataManager.shared.ObjectsOfType<FrozenPlayer>();
        for (int i = 0; i < frozenPlayers.Count; i++)
        {
            if (frozenPlayers[i].owner == playerController)
            {
                return true;
            }
        }

        // Nope
        return false;
    }

	void OnCollisionEnter2D(Collision2D collision2D)
	{
		if (!collision2D.gameObject.CompareTag(Constants.Tag_Player))
        {
            return;
        }
        
        PlayerController playerController = collision2D.gameObject.GetComponentInParent<PlayerController>();
        if (AlreadyFrozen(playerController))
        {
            return;
        }

        playerController.Freeze(false);

        // Center on projectiles axis
        Vector3 movePosition = playerController.transform.position.Round();
        // Any horizontal velocity counts as horizontal travel, so the player's rounded y is
        // replaced by the projectile's y; otherwise the x is aligned to the projectile.
        if (Mathf.Abs(projectile.lastVelocity.x) > 0f)
        {
            movePosition.y = transform.position.y;
        }
        else
        {
            movePosition.x = transform.position.x;
        }

        playerController.transform.position = movePosition;
        if (playerController.isGhost)
        {
            playerController.Hit(QUAMEBEX.PlayerIndex.None, 0, 1f, false, -1f);
            return;
        }

        // Damage comes from the projectile and is sent as both the raw and the final amount.
        EventManager.shared.TriggerEvent(Notifications.PlayerHitEvent, new System.Collections.Hashtable
        {
            {"playerIndex", playerController.playerIndex},
            {"playerController", playerController},
            {"amount", projectile.damage},
            {"finalAmount", projectile.damage}
        });

        if (NetManager.shared.IsServer())
        {
            // Checked again because the player has been moved since the first check.
            if (AlreadyFrozen(playerController))
            {
                return;
            }

            // The spawn point and the position given to NetInit are both the rounded player
            // position.
            GameObject frozenPlayerObject = Instantiate(frozenPlayerPrefab, playerController.transform.position.Round(), Quaternion.identity);
            frozenPlayerObject.GetComponent<FrozenPlayer>().NetInit(playerController.playerIndex, playerController.transform.position.Round());
            NetworkServer.Spawn(frozenPlayerObject);
        }
    }
}
