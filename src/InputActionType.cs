/// <summary>
/// Enumerates input actions, with None at -1 below every real action.
/// </summary>
public enum InputActionType
{
    None = -1,
    Submit = 0,
    Cancel = 1,
    Start = 2,
    Escape = 3,
    Fire = 4,
    Ability = 5,
    Pause = 6,
    Right = 7,
    Left = 8,
    Up = 9,
    Down = 10
}
