/// <summary>
/// Selects the suffix after a score: none, the modifier value or the score value.
/// </summary>
public enum ScoreSuffixType
{
    None = 0,
    ModifierValue = 1,
    ScoreValue = 2
}
