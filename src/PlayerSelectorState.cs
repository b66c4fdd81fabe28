/// <summary>
/// Steps of player selection: choose player, then inputs, then ready; None is -1.
/// </summary>
public enum PlayerSelectorState
{
    None = -1,
    ChoosingPlayer = 0,
    ChoosingInputs = 1,
    Ready = 2
}
