/// <summary>
/// Steps of challenge setup in order: planet, map, difficulty.
/// </summary>
public enum ChallengeSetupState
{
    Planet = 0,
    Map = 1,
    Difficulty = 2
}
