// Stand-in for UnityEngine.Renderer, SpriteRenderer, LineRenderer and ParticleSystemRenderer (headless): keeps what
// is set and reads it back; nothing is drawn. A renderer counts as seen while it is enabled on an active object:
// after LateUpdate its GameObject gets OnBecameVisible when first seen and OnBecameInvisible when no longer.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine {
    /// <summary>
    /// Keeps a static set of renderers that were sent OnBecameVisible, so that SendVisibility can
    /// send OnBecameInvisible once they are destroyed, disabled or inactive.
    /// </summary>
    public class Renderer : Component {
        static readonly HashSet<Renderer> seen = new HashSet<Renderer>(ReferenceEqualityComparer.Instance);

        static Renderer() {
            Engine.LateUpdated += SendVisibility;
            Engine.Resetting += seen.Clear;
        }

        [NonSerialized] Material instance;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Material sharedMaterial { get; set; }

        public Material material {
            get {
                if (instance == null || sharedMaterial != instance) {
                    instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
                    sharedMaterial = instance;
                }
                return instance;
            }
            set { sharedMaterial = value; }
        }

        public bool isVisible {
            get { return enabled && gameObject.activeInHierarchy; }
        }

        /// <summary>
        /// This is a zero-size box at the origin, unlike Unity, whose bounds are the world-space
        /// box around the renderer; the sprite override is also centred at the origin.
        /// </summary>
        public virtual Bounds bounds {
            get { return new Bounds(Vector3.zero); }
        }

        static void SendVisibility() {
            foreach (Renderer r in seen.ToArray()) {
                if (!r || !r.isVisible) {
                    seen.Remove(r);
                    if (r.gameObject) {
                        r.gameObject.SendMessage("OnBecameInvisible", null, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            foreach (Renderer r in Object.FindObjectsOfType<Renderer>()) {
                if (r.isVisible && seen.Add(r)) {
                    r.gameObject.SendMessage("OnBecameVisible", null, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    public class SpriteRenderer : Renderer {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }

        public override Bounds bounds {
            get {
                if (sprite == null) {
                    return base.bounds;
                }
                Vector3 scale = transform.localScale;
                Vector3 size = sprite.bounds.size;
                return new Bounds(new Vector3(size.x * Mathf.Abs(scale.x), size.y * Mathf.Abs(scale.y), 0f));
            }
        }
    }

    public class LineRenderer : Renderer {
        Vector3[] positions = new Vector3[0];

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int numPositions {
            get { return positions.Length; }
            set { Array.Resize(ref positions, value); }
        }

        public void SetPosition(int index, Vector3 position) {
            positions[index] = position;
        }
    }

    public class ParticleSystemRenderer : Renderer {
    }
}
