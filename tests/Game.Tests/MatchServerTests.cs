// Issue 7, the network path: the match server stand-in driven by the game's own LightTcpClient/LightUdpClient on loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using GameMessages;
using GameServer;
using LightNet;
using UnityEngine;
using Xunit;

public class MatchServerTests : IDisposable
{
    readonly MatchServer m_Server = new MatchServer(0, 0, 60f) { Log = TextWriter.Null, CheckAuthKey = key => key == "key" };

    public MatchServerTests()
    {
        // CmdLoginUdp takes its roleID from the login info when it is built.
        LocalPlayerDatabase.LoginInfo = new HttpResponseLogin { roleID = 501 };
    }

    public void Dispose()
    {
        m_Server.Stop();
        LocalPlayerDatabase.LoginInfo = null;
    }

    class Client : IDisposable
    {
        public readonly LightTcpClient m_Tcp = new LightTcpClient();
        readonly LightUdpClient m_Udp = new LightUdpClient();
        public readonly List<object> Got = new List<object>();
        public bool Closed;

        public Client(MatchServer server)
        {
            m_Tcp.Initialize(8192, 131072, 0);
            m_Udp.Initialize(8192, 4096, 0);
            m_Tcp.OnReceiveMessage = m_Udp.OnReceiveMessage = p => Got.Add(LightMessageDecoder.UnPackMessage((BinaryPacket)p));
            m_Tcp.OnClosed = () => Closed = true;
            m_Tcp.Connect(IPAddress.Loopback, server.Port);
            m_Udp.Connect(IPAddress.Loopback, server.UdpPort);
            Until(() => m_Tcp.IsConnected);
        }

        public void Dispose()
        {
            m_Tcp.Close(false);
            m_Udp.Close();
        }

        public void Send(CmdOrRpc m)
        {
            BinaryPacket p = LightMessageEncoder.PackMessage(m);
            if (m is UdpCmdOrRpc)
                m_Udp.Send(p);
            else
                m_Tcp.Send(p);
        }

        public void Until(Func<bool> done, int seconds = 5)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !done(); Thread.Sleep(5))
            {
                Assert.True(DateTime.Now < end, "timed out");
                m_Tcp.Run();
                m_Udp.Run();
            }
        }

        // The first message of type T (that passes the test) received so far or within the time.
        public T Wait<T>(Func<T, bool> test = null, int seconds = 5) where T : class
        {
            T found = null;
            Until(() => (found = Got.OfType<T>().FirstOrDefault(m => test == null || test(m))) != null, seconds);
            return found;
        }

        public RpcSceneInitialize LogIn(uint roleID, string name, uint followID = 0, bool reconnect = false)
        {
            LocalPlayerDatabase.LoginInfo.roleID = roleID;
            var info = new PlayerPublicInfo { accountName = name, ip = "127.0.0.1", iconURL = "", area = "Here", grade = 2 };
            Send(new CmdLogin { gameAuthKey = "key", name = name, skinID = 2, roleID = roleID, publicInfo = info, followID = followID, reconnect = reconnect });
            var init = Wait<RpcSceneInitialize>();
            Send(new CmdLoginUdp());
            Wait<RpcLoginUdpConfirmed>();
            if (!reconnect)
                Send(new CmdSceneLoadComplete());
            return init;
        }

        public int Index<T>()
        {
            return Got.FindIndex(m => m is T);
        }
    }

    static SlitherHeadInfo Head(RpcSlitherHeadSync sync, uint id)
    {
        return sync.slithers.FirstOrDefault(h => h.id == id);
    }

    [Fact]
    public void LoginGivesSceneAndUdpConfirmThenNamesRespawnBeansAndSyncs()
    {
        m_Server.Start();
        using (var c = new Client(m_Server))
        {
            var init = c.LogIn(501, "Ann");
            Assert.Equal(100f, init.sceneRadius);
            Assert.Equal(60, init.timeTotal);
            Assert.InRange(init.timeLeft, 58, 60);
            Assert.Equal(501u, init.playerNameInfo.id);
            Assert.Equal("Ann", init.playerNameInfo.name);
            Assert.Equal("Here", init.playerNameInfo.publicInfo.area);

            var spawn = c.Wait<RpcReSpawn>();
            Assert.Equal(501u, spawn.playerID);
            Assert.Equal(501u, spawn.head.id);
            Assert.Equal(2, spawn.playerInfo.skinID);
            Assert.True(spawn.body.points.Length >= 2);
            Assert.True(Vector2.Distance(init.initialPos, spawn.head.head) < 0.1f);
            Assert.Equal(80, c.Wait<RpcBeanSpawned>().beans.Length);
            var names = c.Wait<RpcNameSync>().names;
            Assert.Contains(names, n => n.id == 501 && !n.npc && n.name == "Ann");
            Assert.Equal(4, names.Count(n => n.npc));

            var heads = c.Wait<RpcSlitherHeadSync>(h => h.slithers.Length == 5);
            Assert.Equal(501u, Head(heads, 501).id);
            Assert.Equal(2, heads.playerInfo.skinID);
            Assert.Equal(5, c.Wait<RpcSlitherBodySync>().slithers.Length);
            Assert.Equal(5, c.Wait<RpcRankSync>().totalPlayerNum);
            Assert.Equal(5, c.Wait<RpcMiniMapSync>().slithers.Length);
            // TCP keeps its order: names, the player's snake, the beans, then the syncs.
            Assert.True(c.Index<RpcNameSync>() < c.Index<RpcReSpawn>());
            Assert.True(c.Index<RpcReSpawn>() < c.Index<RpcBeanSpawned>());
            Assert.True(c.Index<RpcBeanSpawned>() < c.Index<RpcSlitherBodySync>());
        }
    }

    [Fact]
    public void TurnAndBoostDriveTheSnakeAndSetTheBoostAndTurboBits()
    {
        m_Server.Start();
        using (var c = new Client(m_Server))
        {
            c.LogIn(501, "Ann");
            Vector2 start = c.Wait<RpcReSpawn>().head.head;
            Assert.False(Head(c.Wait<RpcSlitherHeadSync>(), 501).accelarating);
            c.Send(new CmdTurn { targetDir = new Vector2(1f, 0f) });
            c.Send(new CmdAccelarate { start = true });
            var boost = Head(c.Wait<RpcSlitherHeadSync>(h => Head(h, 501).accelarating), 501);
            Assert.False(boost.turbo);
            var turbo = Head(c.Wait<RpcSlitherHeadSync>(h => Head(h, 501).turbo), 501);
            Assert.True(turbo.accelarating);
            var moved = Head(c.Wait<RpcSlitherHeadSync>(h => Head(h, 501).head.x > start.x + 5f), 501);
            Assert.InRange(moved.speed.x, 8.5f, 9.1f);
            Assert.True(c.Got.OfType<RpcSlitherHeadSync>().Last().playerInfo.score < 50f);
        }
    }

    [Fact]
    public void ReportedHeadOnABeanDevoursIt()
    {
        m_Server.Start();
        using (var c = new Client(m_Server))
        {
            c.LogIn(501, "Ann");
            BeanInfo bean = c.Wait<RpcBeanSpawned>().beans[0];
            var points = new List<Vector2> { bean.pos, bean.pos - new Vector2(0f, 1f), bean.pos - new Vector2(0f, 2f) };
            c.Send(new CmdSyncSlither { width = 1f, length = 2f, speed = new Vector2(0f, 4f), points = points });
            var devoured = c.Wait<RpcBeanDevoured>(d => d.beanIDs.Contains(bean.id));
            Assert.Equal(501u, devoured.slitherIDs[Array.IndexOf(devoured.beanIDs, bean.id)]);
            c.Wait<RpcSlitherBodySync>(b => b.slithers.Any(s => s.id == 501 && Vector2.Distance(s.points[0], bean.pos) < 0.01f));
        }
    }

    [Fact]
    public void PingDieAndRespawn()
    {
        m_Server.Start();
        using (var c = new Client(m_Server))
        {
            c.LogIn(501, "Ann");
            c.Wait<RpcReSpawn>();
            c.Send(new CmdPing { i = 42 });
            Assert.Equal(42, c.Wait<RpcPong>().i);

            c.Got.Clear();
            c.Send(new CmdDie { killer = 3 });
            Assert.Equal(3u, c.Wait<RpcKiller>().killer);
            c.Wait<RpcBeanFromSlitherSpawned>(b => b.beans[0].skinID == 2);
            Assert.Equal(2, c.Wait<RpcSlitherHeadSync>(h => h.slithers.Length == 4 && Head(h, 501) == null).playerInfo.skinID);

            c.Send(new CmdReSpawn());
            Assert.Equal(501u, c.Wait<RpcReSpawn>().playerID);
            c.Wait<RpcBeanSpawned>(b => b.beans.Length >= 80);
            c.Wait<RpcSlitherHeadSync>(h => Head(h, 501) != null);
        }
    }

    [Fact]
    public void ResetConnectionReconnectsByItselfAndLogsInAgainToTheSameSnake()
    {
        m_Server.Start();
        using (var c = new Client(m_Server))
        {
            c.LogIn(501, "Ann");
            c.Wait<RpcReSpawn>();
            bool reconnected = false;
            c.m_Tcp.OnReConnected = () => reconnected = true;
            m_Server.Drop();
            c.Until(() => reconnected);
            Assert.False(c.Closed);
            c.Got.Clear();
            Assert.Equal(501u, c.LogIn(501, "Ann", 0, true).playerNameInfo.id);
            c.Wait<RpcSlitherBodySync>(b => b.slithers.Any(s => s.id == 501));
            Assert.Equal(-1, c.Index<RpcReSpawn>());
        }
    }

    [Fact]
    public void BadAuthKeyGetsAnErrorAndTheConnectionCloses()
    {
        m_Server.Start();
        using (var c = new Client(m_Server))
        {
            c.Send(new CmdLogin { gameAuthKey = "nope", name = "Eve", roleID = 9 });
            Assert.Equal(Err.BadAuthKey, c.Wait<RpcError>().errorState);
            c.Until(() => c.Closed);
        }
    }

    [Fact]
    public void WitnessWatchesTheFollowedSnakeAndWordsReachBoth()
    {
        m_Server.Start();
        using (var player = new Client(m_Server))
        using (var witness = new Client(m_Server))
        {
            player.LogIn(501, "Ann");
            player.Wait<RpcReSpawn>();
            var init = witness.LogIn(777, "Bob", 501);
            Assert.Equal(501u, init.playerNameInfo.id);
            Assert.Equal(501u, witness.Wait<RpcReSpawn>().playerID);
            Assert.Equal(2, witness.Wait<RpcSlitherHeadSync>().playerInfo.skinID);
            var added = player.Wait<RpcWitnessNewAdd>();
            Assert.Equal(777u, added.id);
            Assert.Equal("Bob", added.name);

            witness.Send(new CmdSendWords { wordID = 1 });
            foreach (var c in new[] { player, witness })
            {
                var words = c.Wait<RpcWitnessWords>();
                Assert.Equal(777u, words.id);
                Assert.Equal("Bob", words.name);
                Assert.Equal(1, words.wordID);
            }
            player.Send(new CmdDie { killer = 0 });
            Assert.Equal(0u, witness.Wait<RpcKiller>().killer);
        }
    }

    [Fact]
    public void MatchEndSendsRanksSelfRankAndGameOver()
    {
        m_Server.MatchSeconds = 2f;
        m_Server.Start();
        using (var c = new Client(m_Server))
        {
            c.LogIn(501, "Ann");
            c.Wait<RpcReSpawn>();
            c.Send(new CmdDie { killer = 2 });
            var ranks = c.Wait<RpcGameOverRanks>(null, 6).ranks;
            var self = c.Wait<RpcGameOverSelfRank>().rank;
            var over = c.Wait<RpcGameOver>();
            Assert.True(c.Index<RpcGameOverRanks>() < c.Index<RpcGameOverSelfRank>());
            Assert.True(c.Index<RpcGameOverSelfRank>() < c.Index<RpcGameOver>());
            Assert.Equal(6, ranks.Length);
            Assert.Equal(2u, ranks.Last().id);
            Assert.Equal(1, ranks.Last().totalKillCount);
            Assert.Equal(Enumerable.Range(1, 5), ranks.Take(5).Select(r => (int)r.rank));
            Assert.Equal(501u, self.id);
            Assert.Equal(ranks.First(r => r.id == 501).rank, self.rank);
            Assert.True(over.maxScore >= 50);
            int count = c.Got.Count;
            DateTime later = DateTime.Now.AddSeconds(0.5);
            c.Until(() => DateTime.Now > later);
            Assert.DoesNotContain(c.Got.Skip(count), m => m is RpcSlitherHeadSync);
        }
    }
}
