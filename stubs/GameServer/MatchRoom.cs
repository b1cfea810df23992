// Stands in for the game's match server: the room itself, the players' and its own wandering snakes, beans,
// deaths, witnesses and the match end, synced about ten times a second.
using System;
using System.Collections.Generic;
using System.Linq;
using GameMessages;
using UnityEngine;

namespace GameServer
{
    public partial class MatchServer
    {
        /// <summary>Arena radius; at most 100, as positions travel packed into 0..200.</summary>
        public float Radius = 100f;
        /// <summary>The room's own wandering snakes in each new match.</summary>
        public int BotCount = 4;

        const int BeanCount = 80;
        const float SpeedNormal = 4f, SpeedFast = 9f, TurnRate = 4f, BaseScore = 20f, StartScore = 50f, BoostCost = 5f, LostSeconds = 10f;
        // Score / 100 to width and length, as the scenes' curves; levels from InGameLevelTable's UpScore.
        static readonly float[] Factors = { 0f, 1f, 10f, 100f }, Widths = { 0.8f, 1.2f, 2.5f, 5f }, Lengths = { 5f, 10f, 30f, 100f };
        static readonly float[] LevelUp = { 100f, 300f, 800f, 2000f };

        readonly System.Random m_Random = new System.Random();
        readonly List<Snake> m_Snakes = new List<Snake>();
        readonly Dictionary<uint, BeanInfo> m_Beans = new Dictionary<uint, BeanInfo>();
        uint m_NextBean = 1, m_NextId = 1000000;
        float m_MatchEnd = float.MaxValue;
        int m_Tick;

        class Snake
        {
            public uint Id;
            public NameInfo Name;
            public Session Owner;
            public List<Vector2> Points;
            public Vector2 Dir, Target;
            public float Score, MaxScore, BoostTime;
            public bool Boost, Dead, FromClient;
            public int Kills, ContinueKills, MaxContinueKills;

            public Vector2 Head
            {
                get { return Points[0]; }
            }
        }

        Vector2 Center
        {
            get { return new Vector2(Radius, Radius); }
        }

        Snake Find(uint id)
        {
            return m_Snakes.Find(x => x.Id == id);
        }

        Snake Own(Session s)
        {
            return s == null || s.Over ? null : m_Snakes.Find(x => x.Owner == s);
        }

        List<Session> Viewers(uint id)
        {
            return m_Sessions.Where(x => x.Ready && !x.Over && x.Watch == id).ToList();
        }

        void SendAll(object m)
        {
            foreach (Session s in m_Sessions)
                if (s.Ready && !s.Over)
                    Send(s, m);
        }

        // A new player gets a snake whose id is its roleID; a follow id watches that snake, or one of the room's own.
        Session Join(CmdLogin l)
        {
            if (!m_Sessions.Any(x => !x.Over))
                NewMatch();
            var s = new Session { Login = l, Id = l.roleID };
            if (l.followID != 0)
            {
                Snake shown = Find(l.followID) ?? m_Snakes.Find(x => x.Owner == null);
                if (shown == null)
                    return null;
                s.Watch = shown.Id;
                if (shown.Owner != null)
                    Send(shown.Owner, new RpcWitnessNewAdd { id = s.Id, name = l.name ?? "" });
            }
            else
            {
                uint id = l.roleID != 0 && Find(l.roleID) == null ? l.roleID : m_NextId++;
                s.Id = s.Watch = NewSnake(s, id, l.name, l.skinID, l.publicInfo).Id;
                SendAll(Names());
            }
            m_Sessions.Add(s);
            return s;
        }

        Snake NewSnake(Session owner, uint id, string name, int skin, PlayerPublicInfo info)
        {
            PlayerPublicInfo p = info ?? new PlayerPublicInfo { grade = 1 }; // a wanderer has the first grade, as a new account
            var sn = new Snake { Id = id, Owner = owner };
            sn.Name = new NameInfo
            {
                id = id, name = name ?? "", npc = owner == null, skinID = skin, teamName = "",
                publicInfo = new PlayerPublicInfo { accountName = p.accountName ?? name ?? "", ip = p.ip ?? "", iconURL = p.iconURL ?? "", sex = p.sex, age = p.age, grade = p.grade, area = p.area ?? "" },
            };
            Place(sn);
            m_Snakes.Add(sn);
            return sn;
        }

        // A new life: somewhere in the inner arena, start score, straight body behind the head.
        void Place(Snake sn)
        {
            Vector2 head = RandomPoint(0.6f);
            sn.Dir = sn.Target = Angle(m_Random.NextDouble() * Math.PI * 2);
            sn.Score = sn.MaxScore = StartScore;
            sn.Dead = sn.Boost = sn.FromClient = false;
            sn.ContinueKills = 0;
            sn.Points = new List<Vector2>();
            for (float at = 0f; at <= Length(sn.Score); at += 0.5f)
                sn.Points.Add(head - sn.Dir * at);
        }

        void NewMatch()
        {
            // Sessions of the last match keep their connections until their clients leave.
            m_Sessions.RemoveAll(x => x.Over);
            m_Snakes.Clear();
            m_Beans.Clear();
            for (uint id = 1; id <= BotCount; id++)
                NewSnake(null, id, "Wanderer " + id, 1 + (int)id % 4, null);
            Refill();
            m_MatchEnd = Now + MatchSeconds;
            Write("match started, " + MatchSeconds + " s");
        }

        // After the scene loaded, or a respawn: names, the snake shown as the player, all beans.
        void Begin(Session s)
        {
            Snake shown = Find(s.Watch);
            Send(s, Names());
            if (shown != null && !shown.Dead)
                Send(s, new RpcReSpawn { playerID = shown.Id, head = HeadOf(shown), body = BodyOf(shown), playerInfo = PlayerInfoOf(shown) });
            Send(s, new RpcBeanSpawned { beans = m_Beans.Values.ToArray() });
        }

        void ReSpawn(Session s)
        {
            Snake me = Own(s);
            if (me == null)
                Begin(s);
            else if (me.Dead)
            {
                Place(me);
                foreach (Session x in Viewers(me.Id))
                    Begin(x);
            }
        }

        void Die(Session s, uint killer)
        {
            Snake me = Own(s);
            Write("CmdDie from " + s.Login.name + ", killer " + killer);
            if (me != null && !me.Dead)
                Kill(me, killer);
        }

        void Kill(Snake sn, uint killer)
        {
            sn.Dead = true;
            Snake k = Find(killer);
            if (k != null && k != sn)
            {
                k.Kills++;
                k.MaxContinueKills = Math.Max(k.MaxContinueKills, ++k.ContinueKills);
            }
            foreach (Session x in Viewers(sn.Id))
                Send(x, new RpcKiller { killer = killer });
            var dropped = new List<BeanInfo>();
            for (int i = 0; i < sn.Points.Count; i += 4)
                dropped.Add(NewBean(sn.Points[i], 2f));
            SendAll(new RpcBeanSpawned { beans = dropped.ToArray() });
            SendAll(new RpcBeanFromSlitherSpawned { beans = new[] { new BeanFromSlitherInfo { skinID = sn.Name.skinID, beanIDs = dropped.Select(b => b.id).ToArray() } } });
        }

        // Witness words go to everyone who sees the same snake, its player included.
        void Words(uint watch, uint id, string name, int wordID)
        {
            var words = new RpcWitnessWords { type = 0, id = id, name = name ?? "", wordID = wordID };
            foreach (Session x in Viewers(watch))
                Send(x, words);
        }

        /// <summary>A flower sent over HTTP to a player (roleID) in this room: a flower word (0) from the sender to all who see
        /// that player. The lobby calls it under its lock, which a login here takes under this room's: a pool thread passes it on.</summary>
        public void Flower(uint receiver, uint sender, string senderName)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(_ => { lock (m_Lock) Words(receiver, sender, senderName, 0); });
        }

        // CmdTurn/CmdAccelarate let the server move the snake; CmdSyncSlither hands it the client's own.
        void Steer(Session s, object m)
        {
            Snake me = Own(s);
            if (me == null || me.Dead)
                return;
            if (m is CmdTurn && ((CmdTurn)m).targetDir.sqrMagnitude > 0f)
            {
                me.Target = ((CmdTurn)m).targetDir.normalized;
                me.FromClient = false;
            }
            else if (m is CmdAccelarate)
            {
                me.Boost = ((CmdAccelarate)m).start;
                me.FromClient = false;
            }
            else if (m is CmdSyncSlither)
            {
                var sync = (CmdSyncSlither)m;
                me.FromClient = true;
                me.Boost = sync.accelarating;
                if (sync.points.Count > 0)
                    me.Points = new List<Vector2>(sync.points);
                if (sync.speed.sqrMagnitude > 0f)
                    me.Dir = me.Target = sync.speed.normalized;
            }
        }

        void Tick(float dt)
        {
            if (Now >= m_MatchEnd)
                EndMatch();
            m_Tick++;
            var eaten = new List<uint>();
            var eaters = new List<uint>();
            foreach (Snake sn in m_Snakes.Where(x => !x.Dead))
            {
                if (sn.Owner == null)
                    Wander(sn);
                if (sn.Boost && sn.Score <= BaseScore)
                    sn.Boost = false;
                sn.BoostTime = sn.Boost ? sn.BoostTime + dt : 0f;
                if (sn.Boost)
                    sn.Score = Math.Max(BaseScore, sn.Score - BoostCost * dt);
                if (!sn.FromClient)
                    Move(sn, dt);
                if (Vector2.Distance(sn.Head, Center) > Radius)
                {
                    Kill(sn, 0);
                    continue;
                }
                float reach = Width(sn.Score) * 1.25f + 0.3f;
                foreach (BeanInfo b in m_Beans.Values.Where(b => Vector2.Distance(b.pos, sn.Head) < reach).ToList())
                {
                    m_Beans.Remove(b.id);
                    eaten.Add(b.id);
                    eaters.Add(sn.Id);
                    sn.Score += b.value;
                }
                sn.MaxScore = Math.Max(sn.MaxScore, sn.Score);
            }
            if (eaten.Count > 0)
                SendAll(new RpcBeanDevoured { kill = false, beanIDs = eaten.ToArray(), slitherIDs = eaters.ToArray() });
            BeanInfo[] fresh = Refill();
            if (fresh.Length > 0)
                SendAll(new RpcBeanSpawned { beans = fresh });
            Sync();
            foreach (Session s in m_Sessions.Where(x => x.Conn == null && Now - x.Lost > LostSeconds).ToList())
            {
                m_Sessions.Remove(s);
                m_Snakes.RemoveAll(x => x.Owner == s);
                Write("left: " + s.Login.name);
            }
        }

        // Heads (UDP) and bodies every tick, ranks and the minimap every second.
        void Sync()
        {
            List<Snake> alive = m_Snakes.Where(x => !x.Dead).ToList();
            SlitherHeadInfo[] heads = alive.Select(HeadOf).ToArray();
            var bodies = new RpcSlitherBodySync { slithers = alive.Select(BodyOf).ToArray() };
            var ranks = new RpcRankSync
            {
                topRanks = alive.OrderByDescending(x => x.Score).Take(10).Select(x => new RankInfo { id = x.Id, score = x.Score, slitherNum = 1 }).ToArray(),
                totalPlayerNum = alive.Count,
            };
            var map = new RpcMiniMapSync { slithers = alive.Select(x => new MiniSlitherInfo { id = x.Id, head = x.Head }).ToArray() };
            foreach (Session s in m_Sessions)
            {
                Snake shown = Find(s.Watch);
                if (!s.Ready || s.Over || s.Conn == null || shown == null)
                    continue;
                Send(s, new RpcSlitherHeadSync { slithers = heads, playerInfo = PlayerInfoOf(shown) });
                Send(s, bodies);
                if (m_Tick % 10 == 0)
                {
                    Send(s, ranks);
                    Send(s, map);
                }
            }
        }

        void EndMatch()
        {
            m_MatchEnd = float.MaxValue;
            List<Snake> ranked = m_Snakes.OrderByDescending(x => x.Score).ToList();
            List<PlayerSummaryInfo> ranks = ranked.Select((x, i) => Summary(x, i + 1)).ToList();
            // The last entry is the MVP: the most kills, the better score among equals.
            Snake mvp = ranked.OrderByDescending(x => x.Kills).FirstOrDefault();
            if (mvp != null)
                ranks.Add(Summary(mvp, ranked.IndexOf(mvp) + 1));
            foreach (Session s in m_Sessions.Where(x => !x.Over))
            {
                s.Over = true;
                Snake shown = Find(s.Watch);
                if (shown == null)
                    continue;
                Send(s, new RpcGameOverRanks { ranks = ranks.ToArray() });
                Send(s, new RpcGameOverSelfRank { rank = Summary(shown, ranked.IndexOf(shown) + 1) });
                Send(s, new RpcGameOver { maxScore = (int)shown.MaxScore, maxContinueKill = shown.MaxContinueKills });
                if (shown.Owner == s && GameOver != null)
                    GameOver(s.Login.gameAuthKey, (int)shown.MaxScore, shown.MaxContinueKills);
            }
            Write("match over");
        }

        void Wander(Snake sn)
        {
            if (Vector2.Distance(sn.Head, Center) > Radius * 0.7f)
                sn.Target = (Center - sn.Head).normalized;
            else if (m_Random.Next(10) == 0)
                sn.Target = Angle(Math.Atan2(sn.Dir.y, sn.Dir.x) + (m_Random.NextDouble() - 0.5) * 2);
            if (m_Random.Next(50) == 0)
                sn.Boost = !sn.Boost && sn.Score > BaseScore * 2;
        }

        // Turns toward the target at TurnRate, moves the head on and drags the body to the snake's length.
        static void Move(Snake sn, float dt)
        {
            double from = Math.Atan2(sn.Dir.y, sn.Dir.x);
            double turn = Math.IEEERemainder(Math.Atan2(sn.Target.y, sn.Target.x) - from, Math.PI * 2);
            sn.Dir = Angle(from + Math.Max(-TurnRate * dt, Math.Min(TurnRate * dt, turn)));
            sn.Points.Insert(0, sn.Head + sn.Dir * ((sn.Boost ? SpeedFast : SpeedNormal) * dt));
            float length = Length(sn.Score), along = 0f;
            for (int i = 1; i < sn.Points.Count; i++)
            {
                float step = Vector2.Distance(sn.Points[i - 1], sn.Points[i]);
                if (along + step >= length && step > 0f)
                {
                    sn.Points[i] = sn.Points[i - 1] + (sn.Points[i] - sn.Points[i - 1]) * ((length - along) / step);
                    sn.Points.RemoveRange(i + 1, sn.Points.Count - i - 1);
                    break;
                }
                along += step;
            }
        }

        BeanInfo[] Refill()
        {
            var fresh = new List<BeanInfo>();
            while (m_Beans.Count < BeanCount)
                fresh.Add(NewBean(RandomPoint(0.95f), 1 + m_Random.Next(3)));
            return fresh.ToArray();
        }

        BeanInfo NewBean(Vector2 pos, float value)
        {
            float max = Radius * 2f;
            var bean = new BeanInfo { id = m_NextBean++, pos = new Vector2(Math.Min(max, Math.Max(0f, pos.x)), Math.Min(max, Math.Max(0f, pos.y))), value = value };
            m_Beans[bean.id] = bean;
            return bean;
        }

        Vector2 RandomPoint(float part)
        {
            return Center + Angle(m_Random.NextDouble() * Math.PI * 2) * (float)(Math.Sqrt(m_Random.NextDouble()) * Radius * part);
        }

        static Vector2 Angle(double radians)
        {
            return new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians));
        }

        static float Curve(float score, float[] values)
        {
            float f = score / 100f;
            for (int i = 1; i < Factors.Length; i++)
                if (f <= Factors[i])
                    return values[i - 1] + (values[i] - values[i - 1]) * (f - Factors[i - 1]) / (Factors[i] - Factors[i - 1]);
            return values[values.Length - 1];
        }

        static float Width(float score)
        {
            return Curve(score, Widths);
        }

        static float Length(float score)
        {
            return Curve(score, Lengths);
        }

        // Bit 0x04 is a boost, 0x08 a turbo: a boost held for over a second.
        static SlitherHeadInfo HeadOf(Snake sn)
        {
            return new SlitherHeadInfo
            {
                id = sn.Id, width = Width(sn.Score), length = Length(sn.Score), level = (byte)(1 + LevelUp.Count(up => sn.Score > up)),
                state = (byte)((sn.Boost ? 0x04 : 0) | (sn.BoostTime > 1f ? 0x08 : 0)), speed = sn.Dir * (sn.Boost ? SpeedFast : SpeedNormal), head = sn.Head,
            };
        }

        static SlitherBodyInfo BodyOf(Snake sn)
        {
            return new SlitherBodyInfo { id = sn.Id, points = sn.Points.ToArray() };
        }

        SlitherPlayerInfo PlayerInfoOf(Snake sn)
        {
            return new SlitherPlayerInfo
            {
                skinID = (ushort)sn.Name.skinID, playerRank = (ushort)(1 + m_Snakes.Count(x => !x.Dead && x.Score > sn.Score)),
                continueKillCount = (short)sn.ContinueKills, totalKillCount = (short)sn.Kills, score = sn.Score,
            };
        }

        static PlayerSummaryInfo Summary(Snake sn, int rank)
        {
            return new PlayerSummaryInfo { length = Length(sn.Score), maxLength = Length(sn.MaxScore), totalKillCount = sn.Kills, continueKillCount = sn.MaxContinueKills, id = sn.Id, rank = (short)rank };
        }

        RpcNameSync Names()
        {
            return new RpcNameSync { names = m_Snakes.Select(x => x.Name).ToArray() };
        }
    }
}
