// Stand-in for the UnityEngine.Scripting namespace: imported by a script, nothing in it is used.
namespace UnityEngine.Scripting {
    /// <summary>
    /// Unlike Unity's namespace, this declares no attributes such as Preserve.
    /// </summary>
    internal static class Namespace {
    }
}
