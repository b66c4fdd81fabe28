using QUAMEBEX;

//
//  SIGPlayer.cs
//
//  The lobby's record of one player: who plays the slot (local, remote, bot or a
//  scripted demo), with which character, from which connection, and the avatar
//  (PlayerController) once the match has spawned it.
//

public class SIGPlayer {
	public PlayerIndex playerIndex = PlayerIndex.None;
	public QUAMEBEX.SIGPlayerType type;
	public CharacterInfo characterInfo;
	public bool randomCharacter;
	public bool characterLocked;
	public string connectionGUID = string.Empty;
	public string nickname = string.Empty;
	public int controllerMappingType;
	public int rtt;
	public PlayerController playerController;

	public bool IsLocal() {
		return type == QUAMEBEX.SIGPlayerType.Local;
	}

	// players of this game's connection are local, the others remote; bots and demo players keep their type
	public void ReassignLocality() {
		if (type != QUAMEBEX.SIGPlayerType.Local && type != QUAMEBEX.SIGPlayerType.Remote) {
			return;
		}
		type = connectionGUID == NetManager.shared.GUID() ? QUAMEBEX.SIGPlayerType.Local : QUAMEBEX.SIGPlayerType.Remote;
	}

	// the nickname of the player's connection; bots have none
	public void UpdateNickname() {
		nickname = type == QUAMEBEX.SIGPlayerType.Bot ? string.Empty : NetManager.shared.NicknameForGUID(connectionGUID);
	}

	// the local connection has no delay; a remote one keeps the last rtt received for it
	public void UpdateRTT() {
		if (connectionGUID == NetManager.shared.GUIDForLocalConnection()) {
			rtt = 0;
		}
	}

	public string DisplayNickname(bool onlineOnly = false, bool upperCase = false) {
		if (onlineOnly && !NetManager.shared.IsOnline()) {
			return string.Empty;
		}
		return upperCase ? nickname.ToUpper() : nickname;
	}
}
