/// <summary>
/// Names follow-up actions after a reset: activate, deactivate or destroy, with None at -1.
/// </summary>
public enum PostResetAction
{
    None = -1,
    ShouldActivate = 0,
    ShouldDeactivate = 1,
    ShouldDestroy = 2
}
