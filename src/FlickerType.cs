/// <summary>
/// Kinds of flicker: Random or Cycle.
/// </summary>
public enum FlickerType
{
    Random,
    Cycle
}
