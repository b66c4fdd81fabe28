/// <summary>
/// Names the actions a map reset can take, with None at -1.
/// </summary>
public enum MapResetAction
{
    None = -1,
    Destroy = 0,
    Kill = 1,
    Revive = 2
}
