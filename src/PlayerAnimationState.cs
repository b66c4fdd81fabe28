/// <summary>
/// Names player animation states; values are implicit and start at zero.
/// </summary>
public enum PlayerAnimationState
{
    Disappearing,
    Stunned,
    Firing
}
