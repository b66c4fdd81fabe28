/// <summary>
/// Recorder modes with implicit values: stopped is zero, followed by recording, replaying and
/// exporting.
/// </summary>
public enum RecorderState
{
    stopped,
    recording,
    replaying,
    exporting
}
