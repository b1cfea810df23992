// Stand-in for Unity's AnimationCurve and Keyframe (Hermite curve, clamped outside its keys).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        /// <summary>
        /// Read-only here; Unity's Keyframe lets time and value be set, and it also has weighted
        /// tangents, which this stub lacks.
        /// </summary>
        public float time { get; }
        public float value { get; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        Keyframe[] m_Keys = new Keyframe[0];

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = (Keyframe[])keys.Clone();
            Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
        }

        public int length { get { return m_Keys.Length; } }

        public Keyframe this[int index] { get { return m_Keys[index]; } }

        public float Evaluate(float time)
        {
            int n = m_Keys.Length;
            if (n == 0)
                return 0f;
            if (time <= m_Keys[0].time)
                return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time)
                return m_Keys[n - 1].value;
            int i = 1;
            while (m_Keys[i].time < time)
                i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            if (float.IsInfinity(m0) || float.IsInfinity(m1))
                return k0.value;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * m1;
        }
    }
}
