/*
 * Sends log messages to the Unity console with a bracketed category tag, and each category is
 * switched on by an inspector toggle on the shared instance. Category methods print only in the
 * editor. In builds they return before reading shared, so they don't need an instance.
 */
using UnityEngine;

public class DebugManager : MonoBehaviour {
    public static DebugManager shared;

    [Header ("Logging")]
    public bool logNet;
    public bool logPool;
    public bool logDemo;
    public bool logStats;
    public bool logInput;
    public bool logSteam;
    public bool logBots;

    void Awake () {
        // If no instance of DebugManager exists:
        if (shared == null) {
            // The first instance wins; later duplicates destroy their own GameObject.
            shared = this;
        } else {
            // If instance already exists and its not this:
            if (shared != this) {
                // Then destroy it
                Destroy (gameObject);
            }
        }
    }

    /// <summary>
    /// The message is a composite format string filled from args, so literal braces must be
    /// doubled.
    /// </summary>
    public static void Log (string message, params object[] args) {
        Debug.LogFormat (message, args);
    }

    public static void LogType (string type, string message, params object[] args) {
        // Example: LogType("NET", "ping {0}", 5) prints "[NET] ping 5".
        Log ("[" + type + "] " + message, args);
    }

    public static void LOG_NET (string message, params object[] args) {
        // In the editor shared must be set, since the toggle is read from it.
        if (!Application.isEditor || shared.logNet == false) return;
        LogType ("NET", message, args);
    }

    public static void LOG_POOL (string message, params object[] args) {
        if (!Application.isEditor || shared.logPool == false) return;
        LogType ("POOL", message, args);
    }

    public static void LOG_DEMO (string message, params object[] args) {
        if (!Application.isEditor || shared.logDemo == false) return;
        LogType ("DEMO", message, args);
    }

    public static void LOG_STATS (string message, params object[] args) {
        if (!Application.isEditor || shared.logStats == false) return;
        LogType ("STATS", message, args);
    }

    public static void LOG_INPUT (string message, params object[] args) {
        if (!Application.isEditor || shared.logInput == false) return;
        LogType ("INPUT", message, args);
    }

    public static void LOG_STEAM (string message, params object[] args) {
        if (!Application.isEditor || shared.logSteam == false) return;
        LogType ("STEAM", message, args);
    }

    public static void LOG_BOTS (string message, params object[] args) {
        if (!Application.isEditor || shared.logBots == false) return;
        LogType ("BOTS", message, args);
    }
}
