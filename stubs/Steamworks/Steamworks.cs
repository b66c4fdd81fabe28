// Stand-in for Steamworks.NET (headless): there is no Steam client, so SteamAPI.Init() answers false, callbacks
// never fire and every call answers false, zero or empty.
namespace Steamworks {
    public enum EResult {
    }

    public enum EFriendFlags {
        k_EFriendFlagImmediate = 4
    }

    /// <summary>
    /// Carries no ID here, while Steamworks.NET's CSteamID wraps a 64-bit Steam ID.
    /// </summary>
    public struct CSteamID {
    }

    public struct GameOverlayActivated_t {
        public byte m_bActive;
    }

    public struct UserStatsReceived_t {
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t {
    }

    public sealed class Callback<T> {
        public delegate void DispatchDelegate(T param);

        /// <summary>
        /// The delegate is dropped rather than registered for SteamAPI.RunCallbacks to dispatch.
        /// </summary>
        public static Callback<T> Create(DispatchDelegate func) {
            return new Callback<T>();
        }
    }

    public sealed class CallResult<T> {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        public static CallResult<T> Create(APIDispatchDelegate func = null) {
            return new CallResult<T>();
        }
    }

    public static class SteamAPI {
        public static bool Init() {
            return false;
        }

        public static void RunCallbacks() {
        }

        public static void Shutdown() {
        }
    }

    public static class SteamFriends {
        public static int GetFriendCount(EFriendFlags iFriendFlags) {
            return 0;
        }

        public static string GetPersonaName() {
            return string.Empty;
        }
    }

    public static class SteamUser {
        public static CSteamID GetSteamID() {
            return new CSteamID();
        }
    }

    public static class SteamUserStats {
        public static bool RequestCurrentStats() {
            return false;
        }

        public static bool SetAchievement(string pchName) {
            return false;
        }

        public static bool StoreStats() {
            return false;
        }
    }
}
