/*
 * Wraps the Steam API in a singleton. The first instance starts Steam, registers callbacks and
 * requests the user's stats. It then pumps callbacks every frame and shuts Steam down when
 * destroyed. Every public call except GetSteamID becomes a no-op when Steam failed to start.
 */
using UnityEngine;
using Steamworks;
using ExitGames.Client.Photon;

public class SteamworksManager : MonoBehaviour {

  public static SteamworksManager shared;

  public bool	initialized	{ 
		get; 
		private set; 
  }

	protected Callback<GameOverlayActivated_t> callback_gameOverlayActivated;
	protected Callback<UserStatsReceived_t> callback_userStatsReceived;
	protected CallResult<UserAchievementStored_t> callresult_userAchievementStored;

  void Awake() {
    if (shared == null) {
      shared = this;
      Initialize();
    }
    else if (shared != this) {
      // A duplicate never ran Initialize, so its initialized stays false and its OnDestroy leaves
      // the shared Steam session alone.
      Destroy(gameObject);
    }
  }

	void Initialize() {
		initialized = SteamAPI.Init();
    if (!initialized) {
      return;
    }

		// Callbacks are held in fields so they stay registered for this object's life.
		callback_gameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
		callback_userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
		callresult_userAchievementStored = CallResult<UserAchievementStored_t>.Create(OnUserAchievementStored);

		// Stats must arrive before achievements can be set; the reply is logged by
		// OnUserStatsReceived.
		SteamUserStats.RequestCurrentStats();
    DebugManager.LOG_STEAM("Steam user: " + DisplayName());
	}

	void OnDestroy () {
    if (!initialized) {
      return;
    }
		SteamAPI.Shutdown();
	}

	void Update () {
    if (!initialized) {
      return;
    }
    // Steam callbacks are only delivered while this is pumped.
    SteamAPI.RunCallbacks();
	}

  public string DisplayName() {
    if (!initialized) {
      return "<null>";
    }
    return SteamFriends.GetPersonaName();
  }

  public void Friends() {
    if (!initialized) {
      return;
    }
    int friendCount = SteamFriends.GetFriendCount (EFriendFlags.k_EFriendFlagImmediate);

    for (var i = 0; i < friendCount; ++i) {
      
    }
  }

  public CSteamID GetSteamID() {
    return SteamUser.GetSteamID();
  }

  public void EarnAchievement(string steamworksID) {
    if (!initialized) {
      return;
    }
    // Changes the achievement locally; SaveAchievements must follow to upload it.
    SteamUserStats.SetAchievement(steamworksID);
  }

  public void SaveAchievements() {
    if (!initialized) {
      return;
    }
    SteamUserStats.StoreStats();
  }

	void OnGameOverlayActivated( GameOverlayActivated_t callback ) {
    DebugManager.LOG_STEAM("Steam overlay: " + callback.m_bActive);
	}

	void OnUserStatsReceived (UserStatsReceived_t callback) {
    DebugManager.LOG_STEAM("Steam user stats: " + callback.m_eResult);
	}

	void OnUserAchievementStored (UserAchievementStored_t callresult, bool bIOFailure) {
    if (bIOFailure) {
      DebugManager.LOG_STEAM("There was an error storing the achievement.");
    }
    else {
      DebugManager.LOG_STEAM("The achievement was stored.");
    }
	}
}
