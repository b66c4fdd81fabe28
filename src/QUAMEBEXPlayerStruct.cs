/// <summary>
/// Describes one player slot: index, type, character choice and lock, connection GUID and nickname.
/// </summary>
public struct QUAMEBEXPlayerStruct
{
    public int playerIndex;
    public int type;
    public bool randomCharacter;
    public int characterIndex;
    public bool characterLocked;
    public string connectionGUID;
    public string nickname;
}
