using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class MathUtility
{
    /// <summary>
    /// A monotonic clock in milliseconds.
    /// </summary>
    public static long timestamp { get { return System.Environment.TickCount64; } }

    /// <summary>
    /// Lower-case hex SHA-1 of the UTF-8 text.
    /// </summary>
    public static string SHA1Encode(string text)
    {
        return SHA1Encode(Encoding.UTF8.GetBytes(text));
    }

    public static string SHA1Encode(byte[] data)
    {
        return System.Convert.ToHexString(SHA1.HashData(data)).ToLowerInvariant();
    }

    /// <summary>
    /// ASCII characters count 1, any other character 2.
    /// </summary>
    public static int CalculateStringLengthInAscii(string text)
    {
        int length = 0;
        foreach (char c in text)
            length += c < 128 ? 1 : 2;
        return length;
    }

    public static Vector2 Mul(Vector2 a, Vector2 b)
    {
        return new Vector2(a.x * b.x, a.y * b.y);
    }

    public static Vector2 Div(Vector2 a, Vector2 b)
    {
        return new Vector2(a.x / b.x, a.y / b.y);
    }

    /// <summary>
    /// Per component: a + (b - a) * t.
    /// </summary>
    public static Vector2 Lerp(Vector2 a, Vector2 b, Vector2 t)
    {
        return a + Mul(b - a, t);
    }

    public static Vector3 ExpandZ(Vector2 v, float z)
    {
        return new Vector3(v.x, v.y, z);
    }

    /// <summary>
    /// v lengthened to min when it is shorter; a zero vector stays zero.
    /// </summary>
    public static Vector2 ClampMagnitudeMin(Vector2 v, float min)
    {
        return v.magnitude < min ? v.normalized * min : v;
    }

    public static void ListSwap<T>(List<T> list, int a, int b)
    {
        T item = list[a];
        list[a] = list[b];
        list[b] = item;
    }

    /// <summary>
    /// A normally distributed offset (Box-Muller) with standard deviation sigma on each axis.
    /// </summary>
    public static Vector2 GaussianRandom2D(float sigma)
    {
        float radius = sigma * Mathf.Sqrt(-2f * (float)System.Math.Log(Mathf.Max(Random.Range(0f, 1f), 1e-7f)));
        float angle = 2f * (float)System.Math.PI * Random.Range(0f, 1f);
        return new Vector2(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
    }

    /// <summary>
    /// The part of the XY plane an orthographic camera looking down the z axis sees.
    /// </summary>
    public static AABB Camra2DWorldAABB(Camera camera)
    {
        Vector2 a = camera.ViewportToWorldPoint(Vector3.zero);
        Vector2 b = camera.ViewportToWorldPoint(Vector3.one);
        return new AABB(new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y)), new Vector2(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y)));
    }

    /// <summary>
    /// Fills result with points step apart along the polyline source, from its first point up to a
    /// curve length of length. A source shorter than that ends with its last point.
    /// </summary>
    public static void SampleCurve(List<Vector2> result, IList<Vector2> source, float step, float length)
    {
        result.Clear();
        if (source.Count == 0)
            return;
        step = Mathf.Max(step, 1e-4f);
        result.Add(source[0]);
        float along = 0f;
        float next = step;
        for (int i = 1; i < source.Count && next <= length; ++i)
        {
            Vector2 a = source[i - 1], b = source[i];
            float segment = Vector2.Distance(a, b);
            for (; next <= along + segment && next <= length; next += step)
                result.Add(a + (b - a) * ((next - along) / segment));
            along += segment;
        }
        if (next <= length && along - (next - step) > step * 0.01f)
            result.Add(source[source.Count - 1]);
    }
}
