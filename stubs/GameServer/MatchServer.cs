// Stands in for the game's LightNet match server: one loopback room on a TCP and a UDP port (settings, 0 = free)
// that speaks the game's GameMessages in LightNet frames; this part is the sockets, framing and logins.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using GameMessages;
using LightNet;

namespace GameServer
{
    public partial class MatchServer
    {
        public readonly int Port, UdpPort;
        /// <summary>Seconds a match lasts; a match starts with the first login into an empty room.</summary>
        public float MatchSeconds;
        /// <summary>Checks a login's gameAuthKey, e.g. key => lobby.FindByGameAuthKey(key) != null; null admits any key.</summary>
        public Func<string, bool> CheckAuthKey;
        /// <summary>Told at a match's end of each player's best score and kill streak by its login's gameAuthKey, e.g. lobby.KeepRecords.</summary>
        public Action<string, int, int> GameOver;
        public TextWriter Log = Console.Error;

        static readonly MethodInfo WriteObject = typeof(LightMessageEncoder).GetMethod("WriteObject", BindingFlags.NonPublic | BindingFlags.Static);
        readonly object m_Lock = new object();
        readonly TcpListener m_Listener;
        readonly UdpClient m_Udp;
        readonly Stopwatch m_Clock = Stopwatch.StartNew();
        readonly MemoryStream m_Buffer = new MemoryStream();
        readonly BinaryWriter m_Writer;
        readonly List<Conn> m_Conns = new List<Conn>();
        readonly List<Session> m_Sessions = new List<Session>();
        volatile bool m_Running;

        class Conn
        {
            public TcpClient Tcp;
            public byte Counter;
            public bool Reset;
            public Session Session;
        }

        class Session
        {
            public Conn Conn;
            public CmdLogin Login;
            public IPEndPoint Udp;
            public uint UdpCounter, Id, Watch;
            public bool Ready, Over;
            public float Lost;
        }

        // The game's own framing reads the server's side: AssemblePacket cuts the frames, Run hands them on.
        class TcpFrames : LightTcpClient
        {
            public TcpFrames(Delegates.ObjectCallback<object> on) { Initialize(8192, 131072, 0); OnReceiveMessage = on; }
            public void Feed(byte[] bytes, int count) { AssemblePacket(bytes, count); Run(); }
        }

        class UdpFrames : LightUdpClient
        {
            public UdpFrames(Delegates.ObjectCallback<object> on) { Initialize(4096, 4096, 0); OnReceiveMessage = on; }
            public void Feed(byte[] datagram) { AssemblePacket(datagram, datagram.Length); Run(); }
        }

        static MatchServer()
        {
            // LightMessageRegister fills its field-order cache without a lock: filled here once for every message
            // type, the server's and the game's threads only read it.
            foreach (Type t in typeof(CmdLogin).Assembly.GetTypes())
                if (t.Namespace == "GameMessages")
                    LightMessageRegister.GetFieldInfoList(t);
        }

        /// <summary>Binds both loopback ports at once (0 = a free one, see Port/UdpPort); Start serves them.</summary>
        public MatchServer(int port = 0, int udpPort = 0, float matchSeconds = 180f)
        {
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            m_Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
            UdpPort = ((IPEndPoint)m_Udp.Client.LocalEndPoint).Port;
            MatchSeconds = matchSeconds;
            m_Writer = new BinaryWriter(m_Buffer);
        }

        public void Start()
        {
            m_Running = true;
            Go(Accept, "MatchServer TCP");
            Go(ReceiveUdp, "MatchServer UDP");
            Go(Run, "MatchServer");
            Write("listening on 127.0.0.1, TCP " + Port + ", UDP " + UdpPort);
        }

        public void Stop()
        {
            m_Running = false;
            m_Listener.Stop();
            m_Udp.Close();
            lock (m_Lock)
                foreach (Conn c in m_Conns.ToArray())
                    c.Tcp.Close();
        }

        /// <summary>Resets every TCP connection, so the clients see a read error and reconnect.</summary>
        public void Drop()
        {
            lock (m_Lock)
                foreach (Conn c in m_Conns)
                {
                    // Ends the connection's blocked read; its thread then closes it with a reset.
                    c.Reset = true;
                    try
                    {
                        c.Tcp.Client.Shutdown(SocketShutdown.Receive);
                    }
                    catch (Exception)
                    {
                    }
                }
        }

        static void Go(ThreadStart run, string name)
        {
            // An error ends only its own thread: the process (the host or a test run) goes on.
            new Thread(() => { try { run(); } catch (Exception e) { Console.Error.WriteLine(e); } }) { IsBackground = true, Name = name }.Start();
        }

        float Now
        {
            get { return (float)m_Clock.Elapsed.TotalSeconds; }
        }

        void Write(string text)
        {
            if (Log != null)
                lock (Log) Log.WriteLine("[match] " + text);
        }

        void Accept()
        {
            while (m_Running)
            {
                var c = new Conn();
                try
                {
                    c.Tcp = m_Listener.AcceptTcpClient();
                }
                catch (Exception e)
                {
                    if (m_Running)
                        Write(e.Message);
                    return;
                }
                c.Tcp.NoDelay = true;
                c.Tcp.SendTimeout = 5000;
                lock (m_Lock) m_Conns.Add(c);
                Go(() => Serve(c), "MatchServer connection");
            }
        }

        void Serve(Conn c)
        {
            var frames = new TcpFrames(p => Receive(c, null, p));
            var buffer = new byte[8192];
            try
            {
                NetworkStream stream = c.Tcp.GetStream();
                for (int n; (n = stream.Read(buffer, 0, buffer.Length)) > 0; )
                    frames.Feed(buffer, n);
            }
            catch (Exception)
            {
            }
            lock (m_Lock)
            {
                m_Conns.Remove(c);
                // A lost player stays in the room for a while, so a reconnecting client finds its snake again.
                if (c.Session != null && c.Session.Conn == c)
                {
                    c.Session.Conn = null;
                    c.Session.Lost = Now;
                    Write("connection lost: " + c.Session.Login.name);
                }
            }
            if (c.Reset)
                c.Tcp.Client.Close(0);
            c.Tcp.Close();
        }

        void ReceiveUdp()
        {
            var ends = new Dictionary<IPEndPoint, UdpFrames>();
            while (m_Running)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] datagram;
                try
                {
                    datagram = m_Udp.Receive(ref from);
                }
                catch (Exception)
                {
                    continue;
                }
                UdpFrames end;
                if (!ends.TryGetValue(from, out end))
                    ends[from] = end = new UdpFrames(p => Receive(null, from, p));
                end.Feed(datagram);
            }
        }

        void Receive(Conn c, IPEndPoint from, object packet)
        {
            object m = LightMessageDecoder.UnPackMessage((BinaryPacket)packet);
            lock (m_Lock)
            {
                try
                {
                    if (m == null)
                        Write("undecodable packet " + ((BinaryPacket)packet).protocalID);
                    else if (c != null)
                        OnTcp(c, m);
                    else
                        OnUdp(from, m);
                }
                catch (Exception e)
                {
                    Write(e.ToString());
                }
            }
        }

        void Run()
        {
            float last = Now;
            while (m_Running)
            {
                Thread.Sleep(100);
                lock (m_Lock)
                {
                    try
                    {
                        Tick(Now - last);
                    }
                    catch (Exception e)
                    {
                        Write(e.ToString());
                    }
                }
                last = Now;
            }
        }

        void OnTcp(Conn c, object m)
        {
            Session s = c.Session;
            if (m is CmdLogin)
                Login(c, (CmdLogin)m);
            else if (m is CmdPing)
                SendTcp(c, new RpcPong { i = ((CmdPing)m).i });
            else if (s == null || s.Over)
                return;
            else if (m is CmdSceneLoadComplete)
            {
                s.Ready = true;
                Begin(s);
            }
            else if (m is CmdReSpawn)
                ReSpawn(s);
            else if (m is CmdDie)
                Die(s, ((CmdDie)m).killer);
            else if (m is CmdSendWords)
                Words(s.Watch, s.Id, s.Login.name, ((CmdSendWords)m).wordID);
        }

        void OnUdp(IPEndPoint from, object m)
        {
            if (m is CmdLoginUdp)
            {
                Session s = m_Sessions.LastOrDefault(x => !x.Over && x.Login.roleID == ((CmdLoginUdp)m).roleID);
                if (s != null)
                {
                    s.Udp = from;
                    Send(s, new RpcLoginUdpConfirmed());
                }
            }
            else
                Steer(m_Sessions.LastOrDefault(x => from.Equals(x.Udp)), m);
        }

        void Login(Conn c, CmdLogin l)
        {
            if (CheckAuthKey != null && !CheckAuthKey(l.gameAuthKey))
            {
                Write("login refused, unknown gameAuthKey: " + l.name);
                SendTcp(c, new RpcError { errorState = Err.BadAuthKey });
                c.Tcp.Client.Shutdown(SocketShutdown.Send);
                return;
            }
            Session s = c.Session != null && !c.Session.Over ? c.Session : null;
            if (s == null && l.reconnect)
                s = m_Sessions.LastOrDefault(x => !x.Over && x.Login.roleID == l.roleID && x.Login.gameAuthKey == l.gameAuthKey);
            if (s == null)
                s = Join(l);
            Snake shown = s != null ? Find(s.Watch) : null;
            if (shown == null)
            {
                SendTcp(c, new RpcError { errorState = Err.UnknownAccount });
                c.Tcp.Client.Shutdown(SocketShutdown.Send);
                return;
            }
            if (s.Conn != null && s.Conn != c)
                s.Conn.Tcp.Close();
            s.Conn = c;
            c.Session = s;
            Write((l.reconnect ? "reconnected: " : "login: ") + l.name + (l.followID != 0 ? " watching " + s.Watch : ""));
            SendTcp(c, new RpcSceneInitialize
            {
                sceneRadius = Radius, timeTotal = (int)MatchSeconds, timeLeft = (int)Math.Ceiling(m_MatchEnd - Now),
                collisionDistanceHead = 1f, collisionDistanceTail = 0f, initialPos = shown.Head, playerNameInfo = shown.Name,
            });
        }

        BinaryPacket Pack(object m)
        {
            ushort protocal = LightMessageRegister.MessageProtocal[m.GetType()];
            if (protocal == LightMessageRegister.JSON_PROTOCAL)
                return LightMessageEncoder.PackMessage(m);
            // PackMessage writes binary messages into one static buffer that the game's thread also uses, so the
            // server hands its own writer to the encoder's WriteObject.
            m_Buffer.SetLength(0);
            WriteObject.Invoke(null, new object[] { m_Writer, m });
            m_Writer.Flush();
            return new BinaryPacket { protocalID = protocal, data = m_Buffer.ToArray(), Length = (int)m_Buffer.Length };
        }

        // The frame LightTcpClient/LightUdpClient write (theirs is private and pooled with the game's thread): protocol id,
        // length with the header, then the TCP CRC seeded with the connection's send counter or the UDP send counter, then the payload.
        static byte[] Frame(BinaryPacket p, uint word)
        {
            var frame = new byte[p.Length + 10];
            BitConverter.GetBytes(p.protocalID).CopyTo(frame, 0);
            BitConverter.GetBytes(frame.Length).CopyTo(frame, 2);
            BitConverter.GetBytes(word).CopyTo(frame, 6);
            Array.Copy(p.data, 0, frame, 10, p.Length);
            return frame;
        }

        void SendTcp(Conn c, object m)
        {
            BinaryPacket p = Pack(m);
            byte[] frame = Frame(p, CRC.crc32(p.data, p.Length, true, c.Counter++));
            try
            {
                c.Tcp.GetStream().Write(frame, 0, frame.Length);
            }
            catch (Exception)
            {
            }
        }

        void Send(Session s, object m)
        {
            if (!(m is UdpCmdOrRpc))
            {
                if (s.Conn != null)
                    SendTcp(s.Conn, m);
            }
            else if (s.Udp != null)
            {
                byte[] frame = Frame(Pack(m), s.UdpCounter++);
                try
                {
                    m_Udp.Send(frame, frame.Length, s.Udp);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
