/// <summary>
/// Tracks the remapping steps in order, with Idle at -1 outside them.
/// </summary>
public enum KeyboardLayoutState
{
    Idle = -1,
    AboutToRemap = 0,
    Remapping = 1,
    DoneRemapping = 2
}
