/// <summary>
/// Selects whether a score is formatted as an integer or a float.
/// </summary>
public enum ScoreFormatType
{
    Integer = 0,
    Float = 1
}
