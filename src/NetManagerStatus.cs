/// <summary>
/// Reports network status through fetching, joining, connecting, disconnecting, failing or
/// canceling, with None at -1.
/// </summary>
public enum NetManagerStatus
{
    None = -1,
    FetchingAll = 0,
    FetchedAll = 1,
    FetchedAllLAN = 2,
    FetchingOne = 3,
    Joining = 4,
    NotFound = 5,
    Failed = 6,
    Connected = 7,
    Disconnected = 8,
    Canceled = 9
}
