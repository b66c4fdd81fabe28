// Stand-in for UnityEngine.Bounds: an axis-aligned box, of which the game reads only the size.
namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 size;

        public Bounds(Vector3 size)
        {
            this.size = size;
        }
    }
}
