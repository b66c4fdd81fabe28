/// <summary>
/// Icon kinds for UI messages, with None at -1 below every icon.
/// </summary>
public enum UIIconType
{
    None = -1,
    Info = 0,
    Question = 1,
    Error = 2,
    Warning = 3,
    Network = 4,
    Joystick = 5,
    JoystickError = 6,
    NetworkError = 7,
    Complete = 8
}
