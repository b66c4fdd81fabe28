/// <summary>
/// Orders the match setup steps; Count equals the six steps before it, and TrackAuthoring lies
/// beyond Count.
/// </summary>
enum MatchSetupState
{
    GameMode = 0,
    Planet = 1,
    Map = 2,
    Options = 3,
    Players = 4,
    Continue = 5,
    Count = 6,
    TrackAuthoring = 7
}
