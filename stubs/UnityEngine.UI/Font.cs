// Stand-in for UnityEngine.Font (headless): an asset that keeps its material.
namespace UnityEngine {
    public class Font : Object {
        public Material material { get; set; }
    }
}
