// Stand-in for UnityEngine.ScriptableObject and UnityEngine.TextAsset: data assets that Resources loads.
namespace UnityEngine {
    public class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject, new() {
            return new T();
        }
    }

    public class TextAsset : Object {
        public string text { get; internal set; }
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(text ?? ""); } }
    }
}
