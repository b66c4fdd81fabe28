/*
 * Deploys a networked scanner drone one step ahead of the owner and removes it on the next press.
 * The stage comes from whether any ScannerDrone owned by this player exists. Stage 0 refuses
 * under-cover targets with an error sound. Otherwise it plays the deploy effects locally and
 * spawns the drone on the server only. Stage 1 kills all of the owner's drones. Drones are also
 * removed when the owner picks up the carrier. A spotted-player event flags the bot to use the
 * ability on its next settings update.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class ScannerAbility : BaseAbility
{
    #region Properties, Fields, Delegates

    [Header("Specifics")]
    public GameObject scanner;
    public AudioEvent errorAudio;
    /// <summary>
    /// Set by ScannerSpottedPlayerEvent, then read and cleared in UpdateBotSettings.
    /// </summary>
    bool botUseNextAbility;

    #endregion
    public override void Awake()
    {
        base.Awake();
        EventManager.shared.StartListening(this, Notifications.CarrierPickedUpEvent, CarrierPickedUpEvent);
        EventManager.shared.StartListening(this, Notifications.ScannerSpottedPlayerEvent, ScannerSpottedPlayerEvent);
    }

    #region Tools

    void CarrierPickedUpEvent(System.Collections.Hashtable data)
    {
        // Don't let scanner drone stay out once the owner picks up the carrier
        if (owner == (PlayerController)data["playerController"])
            DestroyExistingScanners();
    }

    void DestroyExistingScanners()
    {
        ScannerDrone[] scanners = GetExistingDrones();

        // Iterates over the array built by ToArray, not the DataManager collection.
        for (int i = scanners.Length - 1; i >= 0; i--)
            scanners[i].Die();
    }

    ScannerDrone[] GetExistingDrones()
    {
        return DataManager.shared.ObjectsOfType<ScannerDrone>().Where(s => s.owner == owner).ToArray();
    }

    protected override void WillActivate(int abilityStage)
    {
        // The owner counts as visible only while deploying, not while recalling.
        visibleWhenActive = abilityStage == 0;
    }

    public override int GetStage()
    {
        return GetExistingDrones().Length > 0 ? 1 : 0;
    }

    protected override bool OnActivate(int abilityStage)
    {
        owner.Freeze(true);

        switch (abilityStage)
        {
            case 0:
                // The target is the rounded ability location plus one abilityDirection.
                Vector3 deployLocation = abilityLocation.Round() + abilityDirection;

                // Don't allow deploy if target is an undercover tile
                if (CommonSceneController.shared.mapInformation.IsUnderCover(deployLocation, .5f))
                {
                    AudioManager.Play(errorAudio, deployLocation);
                    // Returns false to report that activation did not happen.
                    return false;
                }

                effectSpawner.Spawn("dust");
                effectSpawner.Spawn("deploy", deployLocation);
                AudioManager.Play(activationAudio, deployLocation);

                // Effects and sound play on every peer, but only the server creates the networked
                // drone.
                if (NetManager.shared.IsServer())
                    DeployScanner(deployLocation);
                
                break;
            case 1: DestroyExistingScanners(); break;
        }

        return true;
    }

    void DeployScanner(Vector3 scannerLocation)
    {
        GameObject scannerObject = Instantiate(scanner, scannerLocation, Quaternion.identity);
        ScannerDrone drone = scannerObject.GetComponent<ScannerDrone>();
        // Owner index and patrol direction are set before NetworkServer.Spawn, so they are in
        // place at spawn.
        drone.NetworkplayerIndex = owner.playerIndex;
        drone.NetworkpatrolDirection = abilityDirection;

        NetworkServer.Spawn(scannerObject);
    }

    void ScannerSpottedPlayerEvent(System.Collections.Hashtable data)
    {
        // This event carries the player under the key "owner", unlike the "playerController" key
        // used by the carrier event.
        if (owner == (PlayerController)data["owner"])
            botUseNextAbility = true;
    }
    #endregion

    #region Bot

    public override void UpdateBotSettings()
    {
        base.UpdateBotSettings();

        if (botUseNextAbility)
            botSettings.shouldActivateAbility = true;

        // The flag is cleared on every update, so one spotting requests at most one activation.
        botUseNextAbility = false;
    }

    #endregion
}
