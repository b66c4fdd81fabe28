/// <summary>
/// Lists the join menu screens, starting from the main menu at zero.
/// </summary>
public enum JoinUIState
{
    MainMenu = 0,
    JoinPrivate = 1,
    JoinPublic = 2,
    JoinLAN = 3,
    JoinIP = 4
}
