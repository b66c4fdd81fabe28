/// <summary>
/// Trigger wall position: Down at zero, Up at one, None at -1.
/// </summary>
public enum TriggerWallState
{
    None = -1,
    Down = 0,
    Up = 1
}
