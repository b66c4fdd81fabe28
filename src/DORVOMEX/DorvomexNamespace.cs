// GameState, LocaleManager and MusicManager import DORVOMEX; nothing else lives in it.
namespace DORVOMEX
{
    internal static class DorvomexNamespace
    {
    }
}
