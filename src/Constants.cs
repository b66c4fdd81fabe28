/*
 * Holds build-wide settings: which features are on, the frame rate, the pixel-art resolution,
 * gameplay limits, text markup and object tags.
 */
using System.Collections.Generic;
using UnityEngine;
using QUAMEBEX;

public static class Constants
{
    // Which parts of the game this build offers.
    public static Dictionary<Features, bool> FEATURES = new Dictionary<Features, bool> {
        { Features.BOTS, true },
        { Features.NET, true },
        { Features.MATCHLISTING, true },
        { Features.PRIVATESERVER, true },
        { Features.PUBLICSERVER, true },
        { Features.LAN, true },
        { Features.IP, true },
        { Features.TRAINING, false },
        { Features.FORCETRAINING, false },
        { Features.PROFILES, true },
        { Features.EXIT, true },
        { Features.NETSETTINGS, true },
        { Features.CHALLENGE, true },
        { Features.KEEPMATCHALIVE, true }
    };

    public const int FRAME_RATE = 60;
    /// <summary>
    /// One shared instance, so coroutines can yield it again and again instead of creating a new
    /// one each time.
    /// </summary>
    public static readonly WaitForFixedUpdate WAIT_FOR_FIXED_UPDATE = new WaitForFixedUpdate();

    // Native resolution of the pixel art; the window is a whole multiple of it.
    public const int RESOLUTION_X = 480;
    public const int RESOLUTION_Y = 270;
    /// <summary>
    /// x and y are the lowest and highest window multiplier; AspectRatioManager treats 0 as a
    /// free-size window.
    /// </summary>
    public static readonly Vector2 RESOLUTION_MULTIPLIER_RANGE = new Vector2(0, 4);

    public const int PLAYER_HEALTH = 1;
    public const int MAX_BOT_SKILL = 3;
    public const int MIN_POWERUPS_TIMER = 5;
    /// <summary>
    /// A powerups timer at this value switches powerups off, because GameModeRules.SpawnPowerups
    /// returns once the timer reaches it.
    /// </summary>
    public const int MAX_POWERUPS_TIMER = 60;

    public const int MIN_PORT = 1024;
    /// <summary>
    /// The range of ports a user may enter, starting above the well-known ports below 1024.
    /// </summary>
    public const int MAX_PORT = 65535;

    public const float TEXT_SHADOW_ALPHA = 0.5f;

    // Callout markup in texts (Tools.FormatText turns the codes into the colour tags).
    public const string CALLOUT_BEGIN = "<color=#1bcdb4>";
    public const string CALLOUT_END = "</color>";
    public const string CALLOUT_CODE_BEGIN = "<<{";
    public const string CALLOUT_CODE_END = "}>>";

    public const string Tag_Player = "Player";
    public const string Tag_Projectile = "Projectile";
    public const string Tag_Tile = "Tile";
    public const string Tag_BuilderBlock = "BuilderBlock";
    public const string Tag_TeleportTarget = "TeleportTarget";
    public const string Tag_Managers = "Managers";
}
