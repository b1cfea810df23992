using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class MathUtility
{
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
}
