/// <summary>
/// Picks which material to return, shared or starting, with None at -1.
/// </summary>
public enum ReturnMaterial
{
    None = -1,
    SharedMaterial = 0,
    StartingMaterial = 1,
}
