// Issue 2, job 1: messages cross the LightNet layer (codec, TCP/UDP framing, the manager's decode step).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using GameMessages;
using LightNet;
using UnityEngine;
using Xunit;

/// <summary>
/// Several tests call private encoder, decoder and manager methods by name through reflection, so
/// renaming any of them breaks these tests at run time, not at compile time.
/// </summary>
public class LightNetTests
{
    // The receiving clients' framing, fed by hand; with no decode callback the packets queue as they are.
    class TcpEnd : LightTcpClient
    {
        public List<object> Received = new List<object>();
        public TcpEnd() { Initialize(16, 4096, 0); OnReceiveMessage = Received.Add; }
        /// <summary>
        /// The slice is copied into a new array, so AssemblePacket always gets the chunk from index
        /// 0 with count bytes; a count of 0 (a split at either end) feeds an empty chunk.
        /// </summary>
        public void Feed(byte[] bytes, int start, int count) { AssemblePacket(bytes.Skip(start).Take(count).ToArray(), count); }
    }

    class UdpEnd : LightUdpClient
    {
        public List<object> Received = new List<object>();
        public UdpEnd() { Initialize(16, 4096, 0); OnReceiveMessage = Received.Add; }
        /// <summary>
        /// Each Feed hands over exactly one whole datagram; unlike TcpEnd, nothing is ever split
        /// across calls.
        /// </summary>
        public void Feed(byte[] datagram) { AssemblePacket(datagram, datagram.Length); }
    }

    /// <summary>
    /// Got keeps what reaches these handlers in arrival order, and a disconnect adds the string
    /// "disconnected", which tests wait for.
    /// </summary>
    public class Listener : LightNetBehaviour
    {
        public List<object> Got = new List<object>();
        public void OnHead(RpcSlitherHeadSync m) { Got.Add(m); }
        public void OnBody(RpcSlitherBodySync m) { Got.Add(m); }
        public void OnInfo(RpcInfoSync m) { Got.Add(m); }
        public override void OnDisconnected() { Got.Add("disconnected"); }
    }

    /// <summary>
    /// A concrete subclass so the manager can be added as a component; tests reach the generic
    /// base's private OnDecodePacket through it.
    /// </summary>
    public class Net : LightNetManager<Listener> { }

    /// <summary>
    /// Negative speeds, a kill count of -1 and fractional values put both signs and rounding
    /// through the codec; x lets tests tell copies apart.
    /// </summary>
    static RpcSlitherHeadSync HeadSync(float x)
    {
        return new RpcSlitherHeadSync
        {
            slithers = new[]
            {
                new SlitherHeadInfo { id = 7, width = 3.5f, length = 120.25f, level = 4, state = 3, speed = new Vector2(-1.25f, 2.5f), head = new Vector2(x, 99.9f) },
                new SlitherHeadInfo { id = 8, width = 19f, length = 1f, speed = new Vector2(9.5f, -9.5f), head = new Vector2(150f, 0.5f) },
            },
            playerInfo = new SlitherPlayerInfo { skinID = 12, playerRank = 3, continueKillCount = -1, totalKillCount = 9, score = 1234.5f },
        };
    }

    static RpcSlitherBodySync BodySync()
    {
        // The second slither has an empty point array, so a zero-length array is covered.
        return new RpcSlitherBodySync
        {
            slithers = new[]
            {
                new SlitherBodyInfo { id = 7, points = new[] { new Vector2(1.5f, 2.25f), new Vector2(150f, 0f), new Vector2(199.9f, 80.125f) } },
                new SlitherBodyInfo { id = 8, points = new Vector2[0] },
            },
        };
    }

    static RpcInfoSync Info()
    {
        // Non-ASCII text, a space and quotes test string encoding beyond plain ASCII.
        return new RpcInfoSync { info = "维护 at 12:00 \"soon\"", repeatTimes = 2, intervalSec = 30, durationSec = 5, type = 1 };
    }

    // Field by field; floats within one step of the coarsest packing (200 / 65535).
    static void AssertSameFields(object expected, object actual)
    {
        if (expected is float)
        {
            // 0.004 is just over one step: 200 / 65535 ≈ 0.00305.
            Assert.InRange((float)actual, (float)expected - 0.004f, (float)expected + 0.004f);
        }
        else if (expected is IList)
        {
            // Arrays and List<T> both take this branch, so a List field compares equal to an array
            // with the same items; counts must match first.
            var a = (IList)expected;
            var b = (IList)actual;
            Assert.Equal(a.Count, b.Count);
            for (int i = 0; i < a.Count; i++)
            {
                AssertSameFields(a[i], b[i]);
            }
        }
        else if (expected is string)
        {
            Assert.Equal((string)expected, (string)actual);
        }
        else if (expected == null || expected.GetType().IsPrimitive)
        {
            // A null expected value demands a null actual one; ints, bools and bytes must match
            // exactly.
            Assert.Equal(expected, actual);
        }
        else
        {
            // Any other class or struct is compared through its public instance fields, recursing
            // into nested types.
            Assert.NotNull(actual);
            foreach (var f in expected.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                AssertSameFields(f.GetValue(expected), f.GetValue(actual));
            }
        }
    }

    // The bytes a LightTcpClient writes for these messages, read from a loopback peer.
    static byte[] SentOverTcp(params object[] messages)
    {
        // Port 0 lets the OS pick a free port, read back from LocalEndpoint for the client to
        // connect to.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new LightTcpClient();
        client.Initialize(8192, 131072, 0);
        client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        using (var peer = listener.AcceptTcpClient())
        {
            // Sending starts only once the client reports connected; if that takes more than 5000
            // ms, the test fails here.
            Assert.True(SpinWait.SpinUntil(() => client.IsConnected, 5000));
            foreach (var m in messages)
            {
                client.Send(LightMessageEncoder.PackMessage(m));
            }
            // CopyTo reads until the connection ends, so the client must close first or the copy
            // would block; the test relies on every frame queued by Send reaching the peer before
            // the close.
            client.Close(false);
            var stream = new MemoryStream();
            peer.GetStream().CopyTo(stream);
            listener.Stop();
            return stream.ToArray();
        }
    }

    // The datagrams a LightUdpClient sends for these messages, one each.
    static List<byte[]> SentOverUdp(params object[] messages)
    {
        using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            // Without this timeout a lost datagram would block Receive forever; with it, Receive
            // throws after 5 s and the test fails.
            peer.Client.ReceiveTimeout = 5000;
            var client = new LightUdpClient();
            client.Initialize(4096, 4096, 0);
            client.Connect(IPAddress.Loopback, ((IPEndPoint)peer.Client.LocalEndPoint).Port);
            var from = new IPEndPoint(IPAddress.Any, 0);
            // Each send is followed by its receive, so the list holds one datagram per message in
            // the same order as the messages.
            var datagrams = messages.Select(m => { client.Send(LightMessageEncoder.PackMessage(m)); return peer.Receive(ref from); }).ToList();
            client.Close();
            return datagrams;
        }
    }

    static object Decode(object packet)
    {
        // The packets collected by the framing ends and the output of PackMessage are both taken
        // as BinaryPacket here.
        return LightMessageDecoder.UnPackMessage((BinaryPacket)packet);
    }

    [Fact]
    public void MessagesOfEachKindCrossTheManagerOverLoopbackAndComeBackEqual()
    {
        // The frames and the datagram are recorded from separate loopback clients first and
        // replayed below by a fake server, so the manager's receive path runs with no game server.
        var tcpBytes = SentOverTcp(BodySync(), Info());
        var udpDatagrams = SentOverUdp(HeadSync(42.5f));
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        var serverUdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        serverUdp.Client.ReceiveTimeout = 5000;
        // Both objects are destroyed in finally, so a failed assert does not leave them running in
        // the shared player loop for later tests.
        var net = new GameObject("net").AddComponent<Net>();
        var listener = new GameObject("listener").AddComponent<Listener>();
        net.AddListener(listener);
        try
        {
            // The first port is the TCP listener's, the second the UDP socket's.
            net.Connect("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port, ((IPEndPoint)serverUdp.Client.LocalEndPoint).Port);
            using (var peer = server.AcceptTcpClient())
            {
                // The client's first UDP command tells the server where to answer.
                net.Send(new CmdTurn { targetDir = new Vector2(0.6f, -0.8f) });
                // Receive fills clientUdp with the client's UDP address, which the head sync is
                // later sent back to.
                var clientUdp = new IPEndPoint(IPAddress.Any, 0);
                var uplink = new UdpEnd();
                uplink.Feed(serverUdp.Receive(ref clientUdp));
                uplink.Run();
                // Decoding the uplink with a UdpEnd checks the manager's send side as well.
                AssertSameFields(new CmdTurn { targetDir = new Vector2(0.6f, -0.8f) }, Decode(uplink.Received.Single()));

                // NoDelay and the 1 ms pauses push the small writes out as separate segments, so
                // the client gets the frames in pieces.
                peer.NoDelay = true;
                // The fixed seed makes the chunk sizes the same on every run.
                var random = new System.Random(2);
                for (int at = 0, n; at < tcpBytes.Length; at += n)
                {
                    // Next(1, 12) gives 1 to 11 bytes, capped at what is left: with 5 bytes left
                    // and a draw of 9, n is 5.
                    n = Math.Min(random.Next(1, 12), tcpBytes.Length - at);
                    peer.GetStream().Write(tcpBytes, at, n);
                    Thread.Sleep(1);
                }
                // Sent to the address taken from the uplink; order against the TCP bytes does not
                // matter, since each type is picked out below with OfType.
                serverUdp.Send(udpDatagrams[0], udpDatagrams[0].Length, clientUdp);

                // Messages reach the listener only while frames run, so the test runs frames until
                // all three replayed messages (body, info, head) are in, or 5000 ms pass.
                TestScenes.RunUntil(() => listener.Got.Count >= 3, 5000);
            }
            // Single also checks that each type arrived exactly once.
            AssertSameFields(BodySync(), listener.Got.OfType<RpcSlitherBodySync>().Single());
            AssertSameFields(Info(), listener.Got.OfType<RpcInfoSync>().Single());
            AssertSameFields(HeadSync(42.5f), listener.Got.OfType<RpcSlitherHeadSync>().Single());
        }
        finally
        {
            UnityEngine.Object.DestroyImmediate(net.gameObject);
            UnityEngine.Object.DestroyImmediate(listener.gameObject);
            server.Stop();
            serverUdp.Close();
        }
    }

    [Fact]
    public void ManagerDecodeReplacesAQueuedDiscardableAndDropsTheWrongTransport()
    {
        var net = new GameObject("net").AddComponent<Net>();
        // OnDecodePacket takes the packet, the queue it may go into and whether it came over UDP,
        // and returns a bool.
        var decodeStep = typeof(LightNetManager<Listener>).GetMethod("OnDecodePacket", BindingFlags.NonPublic | BindingFlags.Instance);
        var udpQueue = new List<object>();
        var tcpQueue = new List<object>();
        Func<object, List<object>, bool, bool> decode = (m, queue, udp) =>
            (bool)decodeStep.Invoke(net, new object[] { LightMessageEncoder.PackMessage(m), queue, udp });

        // Read from these asserts: true means appended; a second HeadSync returns false but
        // replaces the queued one at index 0 (its x goes from 1f to 2f), while the CmdTurn after
        // it stays, so the count remains 2.
        Assert.True(decode(HeadSync(1f), udpQueue, true));
        Assert.True(decode(new CmdTurn(), udpQueue, true));
        Assert.False(decode(HeadSync(2f), udpQueue, true));
        Assert.Equal(2, udpQueue.Count);
        AssertSameFields(HeadSync(2f), udpQueue[0]);

        // A BodySync offered as UDP and a HeadSync offered as TCP are both refused and queued
        // nowhere; each is taken only on its own transport.
        Assert.False(decode(BodySync(), udpQueue, true));
        Assert.False(decode(HeadSync(3f), tcpQueue, false));
        Assert.True(decode(BodySync(), tcpQueue, false));
        Assert.Equal(2, udpQueue.Count);
        Assert.IsType<RpcSlitherBodySync>(tcpQueue.Single());
        UnityEngine.Object.DestroyImmediate(net.gameObject);
    }

    [Fact]
    public void EveryKindOfFieldComesBackEqualThroughTheCodec()
    {
        var player = new PlayerPublicInfo { accountName = "a", ip = "127.0.0.1", iconURL = "", sex = 1, age = 20, grade = 3, area = "区" };
        // One message of each shape: nested classes, uint.MaxValue, empty strings, a byte array, a
        // List<Vector2>, bools and negative ints.
        var messages = new object[]
        {
            HeadSync(0f), BodySync(), Info(),
            new CmdLogin { gameAuthKey = "key", name = "蛇", skinID = 2, reconnect = true, roleID = 9, time = 100, publicInfo = player, followID = 3, room = 1, teamID = -1 },
            new RpcSceneInitialize { sceneRadius = 300.5f, timeTotal = 180, timeLeft = 90, collisionDistanceHead = 0.25f, initialPos = new Vector2(-12.5f, 7f),
                playerNameInfo = new NameInfo { id = 1, name = "名字", npc = true, teamOrderID = 2, skinID = 5, teamName = "", publicInfo = player } },
            new RpcSysInfoWords { playerIDs = new uint[] { 1, uint.MaxValue }, names = new[] { "x", "", "yz" }, wordID = -3, param = 4 },
            new CmdVoiceChat { id = 1, seq = 2, end = true, data = new byte[] { 0, 255, 7 } },
            new CmdSyncSlither { accelarating = true, width = 2f, length = 3f, speed = new Vector2(1f, -1f), points = new List<Vector2> { new Vector2(1f, 2f), new Vector2(3f, 4f) } },
            new RpcBeanRefresh { beans = new[] { new BeanInfo { id = 1, pos = new Vector2(10f, 20f), value = 0.5f } } },
        };
        foreach (var m in messages)
        {
            var decoded = Decode(LightMessageEncoder.PackMessage(m));
            // The decoded object must be of exactly the same type, not a base or derived one.
            Assert.IsType(m.GetType(), decoded);
            AssertSameFields(m, decoded);
        }
    }

    [Fact]
    public void AnUnsetStringFieldIsPackedAsAnEmptyOne()
    {
        var player = new PlayerPublicInfo { accountName = "a", area = "区" };
        // ip, iconURL and teamName are left null here, and the expected object below has "" for
        // each.
        var sync = (RpcNameSync)Decode(LightMessageEncoder.PackMessage(new RpcNameSync { names = new[] { new NameInfo { id = 1, name = "蛇", skinID = 2, publicInfo = player } } }));
        AssertSameFields(new NameInfo { id = 1, name = "蛇", skinID = 2, teamName = "", publicInfo = new PlayerPublicInfo { accountName = "a", ip = "", iconURL = "", area = "区" } }, sync.names.Single());
    }

    [Fact]
    public void FixedSizeStringsArePaddedOrCutAndComeBackEqual()
    {
        // The attribute is passed in directly, as if read from a field declared with
        // FixedSizeString(8).
        var attributes = new object[] { new FixedSizeString(8) };
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        var write = typeof(LightMessageEncoder).GetMethod("WriteTypeValue", BindingFlags.NonPublic | BindingFlags.Static);
        write.Invoke(null, new object[] { writer, "abc", typeof(string), attributes });
        write.Invoke(null, new object[] { writer, "0123456789", typeof(string), attributes });
        writer.Flush();
        // "abc" is padded to 8 bytes and "0123456789" cut to 8, so the stream holds 8 + 8 = 16.
        Assert.Equal(16, stream.Length);

        var read = typeof(LightMessageDecoder).GetMethod("ReadTypeValue", BindingFlags.NonPublic | BindingFlags.Static);
        // args[1] is the read offset, passed by reference; reusing the same args array makes the
        // second read start at 8, and it ends at 16.
        var args = new object[] { stream.ToArray(), 0, typeof(string), attributes };
        Assert.Equal("abc", (string)read.Invoke(null, args));
        Assert.Equal("01234567", (string)read.Invoke(null, args));
        Assert.Equal(16, args[1]);
    }

    [Fact]
    public void TcpStreamSplitAtAnyByteGivesTheSameMessages()
    {
        var bytes = SentOverTcp(BodySync(), Info(), HeadSync(5f));
        // split runs from 0 to Length inclusive, so an empty first chunk and an empty second chunk
        // are both covered.
        for (int split = 0; split <= bytes.Length; split++)
        {
            var end = new TcpEnd();
            end.Feed(bytes, 0, split);
            end.Feed(bytes, split, bytes.Length - split);
            end.Run();
            Assert.Equal(3, end.Received.Count);
            AssertSameFields(BodySync(), Decode(end.Received[0]));
            AssertSameFields(Info(), Decode(end.Received[1]));
            AssertSameFields(HeadSync(5f), Decode(end.Received[2]));
        }
        // Feeding one byte at a time is the most extreme split; all three messages must still come
        // out.
        var byteWise = new TcpEnd();
        for (int i = 0; i < bytes.Length; i++)
        {
            byteWise.Feed(bytes, i, 1);
        }
        byteWise.Run();
        Assert.Equal(3, byteWise.Received.Count);
        AssertSameFields(HeadSync(5f), Decode(byteWise.Received[2]));
    }

    [Fact]
    public void BadTcpLengthResetsTheBuffer()
    {
        // A single well-formed frame, used both as the base for the broken copies and as the good
        // frame sent after them.
        var good = SentOverTcp(new CmdPing { i = 5 });
        foreach (int badLength in new[] { 9, 4096 + 11, -1 })
        {
            var bad = (byte[])good.Clone();
            // The int32 at offset 2 is the frame length: 9 is less than the 10-byte header, 4096 +
            // 11 is over the 4096 given to TcpEnd, and -1 is negative.
            BitConverter.GetBytes(badLength).CopyTo(bad, 2);
            var end = new TcpEnd();
            end.Feed(bad.Concat(good).ToArray(), 0, bad.Length + good.Length);
            end.Run();
            // Even the good frame fed right after the bad one is lost, since the reset throws away
            // everything buffered.
            Assert.Empty(end.Received);
            // A fresh feed after the reset decodes normally.
            end.Feed(good, 0, good.Length);
            end.Run();
            Assert.Equal(5, ((CmdPing)Decode(end.Received.Single())).i);
        }
    }

    [Fact]
    public void OldUdpCounterIsDropped()
    {
        var datagrams = SentOverUdp(new CmdTurn { targetDir = new Vector2(0f, 1f) }, new CmdTurn { targetDir = new Vector2(1f, 1f) }, new CmdTurn { targetDir = new Vector2(2f, 1f) });
        var end = new UdpEnd();
        end.Feed(datagrams[0]);
        // Fed in the order 0, 2, 1: datagram 1 comes after 2 with an older counter and is dropped,
        // leaving x values 0 and 2.
        end.Feed(datagrams[2]);
        end.Feed(datagrams[1]);
        end.Run();
        Assert.Equal(new[] { 0f, 2f }, end.Received.Select(p => ((CmdTurn)Decode(p)).targetDir.x));
    }

    [Fact]
    public void CrcIsStandardAndTcpFramesAreSeededWithTheSendCounter()
    {
        // 0xCBF43926 is the standard CRC-32 check value for "123456789", proving a seed of 0 gives
        // plain CRC-32; a seed of 1 gives something else.
        Assert.Equal(0xCBF43926u, CRC.crc32(Encoding.ASCII.GetBytes("123456789"), 9, true, 0));
        Assert.NotEqual(CRC.crc32(Encoding.ASCII.GetBytes("123456789"), 9, true, 1), CRC.crc32(Encoding.ASCII.GetBytes("123456789"), 9, true, 0));

        // Three identical pings make frames that differ only in the send counter, so a matching
        // CRC per frame shows the seed is 0, 1, 2.
        var bytes = SentOverTcp(new CmdPing { i = 1 }, new CmdPing { i = 1 }, new CmdPing { i = 1 });
        int at = 0;
        for (byte counter = 0; counter < 3; counter++)
        {
            // Frame layout: an int32 length of the whole frame at +2, the CRC at +6, the payload
            // from +10.
            int length = BitConverter.ToInt32(bytes, at + 2);
            var payload = bytes.Skip(at + 10).Take(length - 10).ToArray();
            Assert.Equal(CRC.crc32(payload, payload.Length, true, counter), BitConverter.ToUInt32(bytes, at + 6));
            at += length;
        }
        // The frames fill the stream exactly, with no bytes left over.
        Assert.Equal(bytes.Length, at);
    }

    [Fact]
    public void AHostNameThatDoesNotResolveIsReportedAsADisconnect()
    {
        var net = new GameObject("net").AddComponent<Net>();
        var listener = new GameObject("listener").AddComponent<Listener>();
        net.AddListener(listener);
        // The .invalid top-level domain is reserved and never resolves, so ports 1 and 2 are never
        // reached.
        net.Connect("no-such-host.invalid", 1, 2);
        // 20000 ms gives a slow DNS failure time to show up as a disconnect.
        TestScenes.RunUntil(() => listener.Got.Contains("disconnected"), 20000);
        Assert.False(net.Connected);
        UnityEngine.Object.DestroyImmediate(net.gameObject);
        UnityEngine.Object.DestroyImmediate(listener.gameObject);
    }

    [Fact]
    public void UdpKeepsReceivingAfterASendToAPortNobodyListensOn()
    {
        int port;
        // Binding and releasing a socket yields a port that nothing is listening on for the first
        // send.
        using (var gone = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            port = ((IPEndPoint)gone.Client.LocalEndPoint).Port;
        }
        var end = new UdpEnd();
        end.Connect(IPAddress.Loopback, port);
        // Refused: the pending receive ends with an error.
        end.Send(LightMessageEncoder.PackMessage(new CmdTurn { targetDir = new Vector2(0f, 1f) }));
        // Gives the refusal time to reach the client's socket before the server binds the port.
        Thread.Sleep(200);
        using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)))
        {
            server.Client.ReceiveTimeout = 5000;
            end.Send(LightMessageEncoder.PackMessage(new CmdTurn { targetDir = new Vector2(1f, 1f) }));
            var from = new IPEndPoint(IPAddress.Any, 0);
            var datagram = server.Receive(ref from);
            // Echoing the datagram back means the client receives its own second CmdTurn.
            server.Send(datagram, datagram.Length, from);
            // Run is called in the loop so the packets received get handed to Received.
            Assert.True(SpinWait.SpinUntil(() => { end.Run(); return end.Received.Count > 0; }, 5000));
        }
        end.Close();
        // Only the second send comes back, with x 1f; the refused first one is never seen again.
        Assert.Equal(1f, ((CmdTurn)Decode(end.Received.Single())).targetDir.x);
    }
}
