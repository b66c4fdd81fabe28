// Stand-in for UnityEngine.Material (headless): a material keeps the properties set on it by name and reads them
// back (an unset one reads as zero); a copy takes its source's values. Nothing is shaded.
using System.Collections.Generic;

namespace UnityEngine {
    public class Material : Object {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        /// <summary>
        /// Unity's Material has no shaderless constructor; here it starts empty.
        /// </summary>
        public Material() {
        }

        public Material(Material source) {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            mainTexture = source.mainTexture;
        }

        public Texture mainTexture { get; set; }

        public void SetFloat(string name, float value) {
            floats[name] = value;
        }

        public float GetFloat(string name) {
            floats.TryGetValue(name, out float value);
            return value;
        }

        public void SetInt(string name, int value) {
            floats[name] = value;
        }

        public void SetColor(string name, Color value) {
            colors[name] = value;
        }
    }
}
