/*
 * Places one block on the grid cell next to the owner. On activation it snaps and freezes the
 * owner, then takes the cell one step along abilityDirection from the rounded location. It then
 * checks that cell against physics layers, the map's keep-clear cells,
 * teleporter/treasure/minecart objects and nearby powerups. A clear cell is built and counts
 * toward spam; a blocked one drops an error marker and does not. Event listeners remove all of the
 * owner's blocks when they pick up a carrier, and on the server trim the oldest block whenever a
 * new one exceeds blockLimit.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class BuilderAbility : BaseAbility {
	public int blockLimit = 5;
	[Header("Specifics")]
	public BuilderBlock block;

	string[] blockingLayers = new string[] {"Props", "Tiles", "Holes", "Players", "StunnedPlayers"};
	System.Type[] typeBlockers = new System.Type[] {typeof(Tile_Teleporter), typeof(Treasure), typeof(MineCart)};


	#region lifecycle
	public override void Awake () {
		base.Awake();

		EventManager.shared.StartListening(this, Notifications.CarrierPickedUpEvent, CarrierPickedUpEvent);
		EventManager.shared.StartListening(this, Notifications.BuilderBlockCreatedEvent, BuilderBlockCreatedEvent);
	}
	#endregion lifecycle

	
	#region methods
	protected override bool OnActivate (int abilityStage) {
		owner.SnapToNearestTarget();
		owner.Freeze(true);

		// Rounding the location to the grid before adding the direction makes the block land
		// exactly one cell away. For example, (2.4, 3.6) facing right becomes (3, 4).
		Vector3 newBlockLocation = abilityLocation.Round() + abilityDirection;

		bool isBlocked = Tools.CollidersAtPosition(newBlockLocation, blockingLayers).Length != 0 || 
							CommonSceneController.shared.mapInformation.KeepClear(newBlockLocation) ||
							Tools.ObjectsOfTypeAtPosition(typeBlockers, newBlockLocation).Count != 0;

		foreach (Powerup powerup in DataManager.shared.ObjectsOfType<Powerup>()) {
			// A powerup within half a cell of the target counts as occupying it.
			if (Vector3.Distance(powerup.gameObject.transform.position, newBlockLocation) < 0.5f) {
				isBlocked = true;
				break;
			}
		}

		if (!isBlocked) {
			BuildBlock(newBlockLocation);
		} else {
			DropErrorMarker(newBlockLocation, DataManager.ColorForPlayerIndex(owner.playerIndex));
			// Returning false keeps a failed build from increasing the spam counter.
			return false;
		}

		return true;
	}


	void CarrierPickedUpEvent (Hashtable data) {
		if (owner == (PlayerController)data["playerController"]) {
			DestroyAllBlocks();
		}
	}


	void BuilderBlockCreatedEvent (Hashtable data) {
		// Only the server trims blocks, since only the server spawns them.
		if (!NetManager.shared.IsServer()) {
			return;
		}

		if ((PlayerController)data["owner"] == owner) {
			CleanupBlocksInPlay();
		}
	}


	List<BuilderBlock> MyBlocks () {
		List<BuilderBlock> myBlocks = new List<BuilderBlock>();
		List<BuilderBlock> allBlocks = DataManager.shared.ObjectsOfType<BuilderBlock>();

		for (int i = 0; i < allBlocks.Count; i++) {
			if (allBlocks[i].owner == owner) {
				myBlocks.Add(allBlocks[i]);
			}
		}

		return myBlocks;
	}


	void DestroyAllBlocks () {
		List<BuilderBlock> myBlocks = MyBlocks();

		// Walks backward so blocks can be killed while their list may change.
		for (int i = myBlocks.Count() - 1; i >= 0; i--) {
			myBlocks[i].GetComponent<Mortality>().Kill();
		}
	}


	void CleanupBlocksInPlay () {
		// A limit of zero or less means unlimited blocks.
		if (blockLimit <= 0) {
			return;
		}

		BuilderBlock[] blocksInPlay = MyBlocks().ToArray();

		if (blocksInPlay.Length > blockLimit) {
			// Only the single oldest block (lowest timestamp) is killed per creation event. For
			// example, limit 5 with 6 blocks removes one.
			blocksInPlay.OrderBy(item => item.timestamp).ToArray()[0].GetComponent<Mortality>().Kill();
		}
	}


	void BuildBlock (Vector3 blockLocation) {
		// The effects play on every peer, but only the server instantiates and network-spawns the
		// block.
		effectSpawner.Spawn("dust");

		AudioManager.Play(activationAudio, blockLocation);
		ControllerManager.ControllerVibrateLight(owner.inputs.rewiredPlayer);

		if (NetManager.shared.IsServer()) {
			BuilderBlock builderBlock = Instantiate(block, blockLocation, Quaternion.identity);
			builderBlock.NetworkplayerIndex = owner.playerIndex;
			NetworkServer.Spawn(builderBlock.gameObject);
		}
	}


	protected override void OnDeactivate () {
		
	}


	public override void UpdateBotSettings () {
		base.UpdateBotSettings();
		
		// When an enemy projectile is near, the bot faces directly away from its velocity and
		// activates, placing a block between itself and the shot.
		if (botSettings.dangerVector != Vector2.zero) {
			botSettings.updateDirection = true;
			botSettings.direction = -botSettings.dangerVector.normalized;
			botSettings.shouldActivateAbility = true;
		}
	}
	#endregion methods
}
