/*
 * Declares a shared vocabulary of player slots, input flags and axes, small serializable records
 * for name/value pairs, titled messages and key/subkey pairs, feature codes, custom network
 * message ids, match phases, UI navigation directions and player kinds. The types hold only data
 * and have no behavior of their own.
 */
namespace QUAMEBEX
{
    /// <summary>
    /// None and Unassigned both equal -1, and PlayerFive, Count and MaxPlayers all equal 4, so
    /// comparisons cannot tell these names apart.
    /// </summary>
    public enum PlayerIndex
    {
        None = -1,
        Unassigned = -1,
        Player1 = 0,
        Player2 = 1,
        Player3 = 2,
        Player4 = 3,
        PlayerFive = 4,
        Count = 4,
        MaxPlayers=4
    }

    public struct InputStates
    {
        public bool fire;
        public bool ability;
        public bool abilityReleased;
        public float directionX;
        public float directionY;
    }

    [System.Serializable]
    public struct NameValue
    {
        public string name;
        public float value;
    }

    [System.Serializable]
    public struct TitleMessage
    {
        public string title;
        public string message;
        public UIIconType iconType;
    }

    [System.Serializable]
    public struct KeySubkey
    {
        public string key;
        public string subkey;
    }

    /// <summary>
    /// Codes step by 100, which leaves gaps between adjacent features.
    /// </summary>
    public enum Features
    {
        BOTS = 100,
        NET = 200,
        MATCHLISTING = 300,
        PRIVATESERVER = 400,
        PUBLICSERVER = 500,
        LAN = 600,
        IP = 700,
        TRAINING = 800,
        FORCETRAINING = 900,
        PROFILES = 1000,
        EXIT = 1100,
        NETSETTINGS = 1200,
        CHALLENGE = 1300,
        KEEPMATCHALIVE = 1400
    }

    /// <summary>
    /// Backed by short, so every id from 5000 to 5012 fits in 16 bits.
    /// </summary>
    public enum NetMessages : short
    {
        addPlayerForConnection = 5000,
        connectionCheck = 5001,
        playAgain = 5002,
        clientDisconnection = 5003,
        readyForNextRound = 5004,
        watchingReplay = 5005,
        doneWatchingReplay = 5006,
        exportingReplay = 5007,
        postRoundInfo = 5008,
        abilityStage = 5009,
        destroy = 5010,
        rtt = 5011,
        nickname = 5012
    }

    /// <summary>
    /// Any at -1 sits below every real match phase.
    /// </summary>
    public enum MatchState
    {
        Any = -1,
        Loading = 0,
        ReadyingUp = 1,
        RoundCountdown = 2,
        RoundActive = 3,
        RoundOver = 4,
        MatchOver = 5
    }

    /// <summary>
    /// none is zero, so a default value means no direction.
    /// </summary>
    public enum UINavigationDirection
    {
        none = 0,
        up = 1,
        right = 2,
        down = 3,
        left = 4
    }

    public enum SIGPlayerType
    {
        None = -1,
        Local = 0,
        Remote = 1,
        Bot = 2,
        Manual = 3
    }

    public enum QUAMEBEXDisturbanceType
    {
        Fire,
        Ability,
        Bump,
        Step,
        Item,
        Teleport,
        Visibility
    }
}
