// Stand-in for UnityEngine.LayerMask (headless): layer names come from a fixed table standing in for the project's
// Tags and Layers settings (Unity's built-in layers, then the names the game's scripts use, from 8 on).
namespace UnityEngine {
    public struct LayerMask {
        static readonly string[] names = {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Players", "GhostPlayers", "StunnedPlayers", "Tiles", "Props", "Holes", "Projectiles", "Enemies",
            "Dead", "Hidden"
        };

        public static int NameToLayer(string layerName) {
            for (int i = 0; i < names.Length; i++) {
                if (names[i] != null && names[i] == layerName) {
                    return i;
                }
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames) {
            int result = 0;
            foreach (string name in layerNames) {
                int layer = NameToLayer(name);
                if (layer != -1) {
                    result |= 1 << layer;
                }
            }
            return result;
        }
    }
}
