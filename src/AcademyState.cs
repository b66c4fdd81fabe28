/// <summary>
/// States of an academy: none, loading, active, defeat or victory.
/// </summary>
public enum AcademyState
{
    None,
    Loading,
    Active,
    Defeat,
    Victory
}
