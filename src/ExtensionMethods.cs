/*
 * Small extension helpers for colours, vectors, numbers, strings, textures and arrays.
 */
using UnityEngine;

public static class ExtensionMethods
{
    public static Color SetAlpha(this Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }

    // Snaps a position to the tile grid (x and y).
    public static Vector3 Round(this Vector3 vector)
    {
        return new Vector3(Mathf.Round(vector.x), Mathf.Round(vector.y), vector.z);
    }

    public static Vector3 ToVector3(this Vector2 vector)
    {
        return new Vector3(vector.x, vector.y, 0f);
    }

    public static Vector2 ToVector2(this Vector3 vector)
    {
        return new Vector2(vector.x, vector.y);
    }

    // Counter-clockwise by the given degrees.
    public static Vector2 Rotate(this Vector2 vector, float degrees)
    {
        float radians = degrees * Mathf.PI / 180f;
        float sin = Mathf.Sin(radians);
        float cos = Mathf.Cos(radians);
        // Example: (1, 0) rotated by 90 degrees gives (0, 1).
        return new Vector2(vector.x * cos - vector.y * sin, vector.x * sin + vector.y * cos);
    }

    public static int FloorInt(this float value)
    {
        return (int)Mathf.Floor(value);
    }

    // Wraps value into min..max (both included).
    public static int Wrap(this int value, int min, int max)
    {
        if (max < min) {
            // An inverted range has no valid value, so min is returned.
            return min;
        }
        int range = max - min + 1;
        // The second modulo fixes C#'s negative remainders. With min 0 and max 3 the range is 4: a
        // value of 5 gives 1, and a value of -1 gives (-1 + 4) % 4 = 3.
        return ((value - min) % range + range) % range + min;
    }

    // 0..1 as a whole percentage; floor so that unfinished progress never reads 100.
    public static int ToIntPercentage(this float value, bool floor = false)
    {
        // Example: 0.996 gives 99 with floor and 100 when rounded.
        return floor ? (int)Mathf.Floor(value * 100f) : Mathf.RoundToInt(value * 100f);
    }

    public static float Remap(this float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    public static string WrapTextWithColor(this string text, Color color)
    {
        // Alpha is included, giving eight hex digits; e.g. opaque white gives FFFFFFFF.
        return string.Format("<color=#{0:X2}{1:X2}{2:X2}{3:X2}>{4}</color>", ColorByte(color.r), ColorByte(color.g), ColorByte(color.b), ColorByte(color.a), text);
    }

    // Copies the render texture's pixels into texture (created on first use).
    public static void ToTexture2D(this RenderTexture renderTexture, ref Texture2D texture)
    {
        if (texture == null) {
            // RGB24 keeps no alpha channel.
            texture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);
        }
        // ReadPixels reads from whichever render texture is active, so that one is swapped in and
        // the previous one is restored afterwards.
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = renderTexture;
        texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        texture.Apply();
        RenderTexture.active = previous;
    }

    // In place (Fisher-Yates).
    public static void Shuffle<T>(this T[] array)
    {
        for (int i = array.Length - 1; i > 0; i--) {
            // The integer Random.Range excludes its upper bound, so i + 1 lets j equal i.
            int j = Random.Range(0, i + 1);
            T swap = array[i];
            array[i] = array[j];
            array[j] = swap;
        }
    }

    static int ColorByte(float channel)
    {
        return Mathf.RoundToInt(Mathf.Clamp(channel, 0f, 1f) * 255f);
    }
}
