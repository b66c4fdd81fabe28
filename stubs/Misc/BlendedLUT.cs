// Stand-in for UnityStandardAssets.ImageEffects.BlendedLUT (headless): the colour-grading camera effect keeps the
// lookup texture and blend it is given; nothing is drawn.
namespace UnityStandardAssets.ImageEffects {
    public class PostEffectsBase : UnityEngine.MonoBehaviour {
    }

    public class BlendedLUT : PostEffectsBase {
        public UnityEngine.Texture2D lookupTexture;
        public float blend;

        public void Convert(UnityEngine.Texture2D temp2DTex, string path, float blend) {
            lookupTexture = temp2DTex;
            this.blend = blend;
        }
    }
}
