// Stand-ins for UnityEngine's Animator (nothing animates), AudioSource and AudioListener (volumes kept; nothing plays) and Ping (answered for loopback only).
using System.Net;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        public void SetBool(string name, bool value) { }
        public void SetTrigger(string name) { }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] float m_Volume = 1f;
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
    }

    public sealed class AudioListener : Behaviour
    {
        static float s_Volume = 1f;
        public static float volume { get { return s_Volume; } set { s_Volume = Mathf.Clamp01(value); } }
    }

    /// <summary>No ICMP: a loopback address answers at once in 0 ms; any other never answers (isDone stays false, time -1).</summary>
    public sealed class Ping
    {
        public Ping(string address)
        {
            IPAddress ip;
            isDone = address == "localhost" || (IPAddress.TryParse(address, out ip) && IPAddress.IsLoopback(ip));
            time = isDone ? 0 : -1;
        }

        public bool isDone { get; private set; }
        public int time { get; private set; }
    }
}
