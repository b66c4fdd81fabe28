// Stand-in for UnityEngine.ScriptableObject and UnityEngine.TextAsset: data assets that Resources loads.
namespace UnityEngine {
    public class ScriptableObject : Object {
    }

    public class TextAsset : Object {
        public string text { get; internal set; }
    }
}
