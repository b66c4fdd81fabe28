// Stand-in for UnityEngine.Random: a seedable generator with Unity's range rules (int max excluded, float max included).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed)
        {
            // A seed yields System.Random's sequence, not Unity's generator, so seeded values
            // differ from Unity's.
            rng = new System.Random(seed);
        }

        public static float value => rng.Next(0x800000) / 8388607f;

        public static float Range(float min, float max) => min + (max - min) * value;

        public static int Range(int min, int max)
        {
            if (min < max) {
                return (int)(min + rng.NextInt64((long)max - min));
            }
            if (min > max) {
                return (int)(min - rng.NextInt64((long)min - max));
            }
            return min;
        }

        public static Vector2 insideUnitCircle {
            get {
                double angle = rng.NextDouble() * 2.0 * Math.PI;
                double r = Math.Sqrt(value);
                return new Vector2((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)));
            }
        }
    }
}
