// The names are the remote message files (CloudDataManager fetches <name>.txt).
public enum CloudDataType
{
    BroadcastMessage,
    Version,
    ReleaseNotes,
    MatchmakingNote
}
