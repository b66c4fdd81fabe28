/// <summary>
/// Yeti behaviour states; none and hiding share -1, so they compare equal.
/// </summary>
public enum YetiState
{
    none = -1,
    hiding = -1,
    entering = 0,
    idle = 1,
    exiting = 2,
    stunned = 3,
    inhaling = 4,
    exhaling = 5
}
