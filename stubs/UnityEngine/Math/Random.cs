// Stand-in for Unity's Random (a shared System.Random).
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, this stub has no InitState, so a sequence can't be repeated from a seed.
    /// </summary>
    public static class Random
    {
        // In [0, 1], both ends included, like Unity's Random.value.
        static float Value() { return System.Random.Shared.Next(0x1000001) / (float)0x1000000; }

        public static float Range(float min, float max) { return min + (max - min) * Value(); }

        public static int Range(int min, int max) { return min < max ? System.Random.Shared.Next(min, max) : min; }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Value() * 2f * (float)System.Math.PI, r = Mathf.Sqrt(Value());
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
        {
            return Color.HSVToRGB(Mathf.Lerp(hueMin, hueMax, Value()), Mathf.Lerp(saturationMin, saturationMax, Value()),
                Mathf.Lerp(valueMin, valueMax, Value()));
        }
    }
}
