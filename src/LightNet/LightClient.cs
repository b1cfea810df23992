/*
 * Base for network clients. Subclasses implement Connect, Send and SendRaw, use m_CycleReadBuffer,
 * and hand finished packets to PushMessage. PushMessage either passes a packet to OnDecodePacket,
 * which may append decoded messages to the shared message list, or queues the packet itself. Run,
 * called repeatedly, drains that list to OnReceiveMessage in arrival order. Once per second it
 * also turns the counters and per-packet byte totals into sendSpeed, recvSpeed and logFlow.
 * Initialize must run before the buffer is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace LightNet
{
    public abstract class LightClient
    {
        /// <summary>
        /// Returning true is what makes the packet's size count in the flow statistics.
        /// </summary>
        public delegate bool DecodePacketCallback(BinaryPacket packet, List<object> messages);

        public DecodePacketCallback OnDecodePacket;
        public Delegates.ObjectCallback<object> OnReceiveMessage;

        protected CycleBuffer m_CycleReadBuffer;
        protected int maxDataLength;

        public string logFlow
        {
            get
            {
                return m_LogFlow;
            }
        }

        public bool isLoggingPacketFlow
        {
            get
            {
                return m_IsLoggingPacketFlow;
            }
            set
            {
                m_IsLoggingPacketFlow = value;
            }
        }

        int m_SendCounter;
        int m_RecvCounter;
        int m_DeltaSendCounter;
        int m_DeltaRecvCounter;
        long m_lastUpdateTime;
        long m_lastFlowStatTime;
        int m_SimulateLag;
        string m_LogFlow;
        List<object> m_PacketMessages = new List<object>();
        /// <summary>
        /// Bytes per packet ID gathered since the last flush while logging is on; every access
        /// locks on this dictionary.
        /// </summary>
        Dictionary<ushort, int> m_PacketFlowCollection = new Dictionary<ushort, int>();
        StringBuilder m_PacketFlowStringBuilder = new StringBuilder();
        Random m_Random = new Random();
        bool m_IsLoggingPacketFlow;

        protected LightClient()
        {
        }

        public virtual void Initialize(int readBufferSize, int maximumDataLength, int simulateLag)
        {
            m_CycleReadBuffer = new CycleBuffer(readBufferSize);
            maxDataLength = maximumDataLength;
            m_SimulateLag = simulateLag;
        }

        public abstract void Connect(IPAddress address, int port);

        public virtual void Run()
        {
            var now = systemTime;
            // With a nonzero simulated lag, messages are delivered only after a random wait of
            // up to that many milliseconds since the last delivery.
            if (m_SimulateLag == 0 || now - m_lastUpdateTime > m_Random.Next(m_SimulateLag))
            {
                // Set even when the list is empty, so the next lagged wait is measured from this
                // pass.
                m_lastUpdateTime = now;
                lock (m_PacketMessages)
                {
                    while (m_PacketMessages.Count > 0)
                    {
                        var msg = m_PacketMessages[0];
                        // Taken from the front under the lock, so messages leave in queued order
                        // and PushMessage's own queuing cannot run meanwhile.
                        m_PacketMessages.RemoveAt(0);
                        if (OnReceiveMessage != null)
                        {
                            OnReceiveMessage.Invoke(msg);
                        }
                    }
                }
            }

            // Once more than 1000 ms have passed, that window's counters become sendSpeed and
            // recvSpeed and restart from zero.
            if (now - m_lastFlowStatTime > 1000)
            {
                m_DeltaSendCounter = m_SendCounter;
                m_DeltaRecvCounter = m_RecvCounter;
                m_SendCounter = 0;
                m_RecvCounter = 0;
                m_lastFlowStatTime = now;
                FlushStatFlowResult();
            }
        }

        public abstract void Send(BinaryPacket packet);

        public abstract void SendRaw(byte[] buffer);

        /// <summary>
        /// Sum passed to AddSendCounter during the last completed window of about one second; the
        /// unit is whatever subclasses pass in.
        /// </summary>
        public int sendSpeed
        {
            get
            {
                return m_DeltaSendCounter;
            }
        }

        public int recvSpeed
        {
            get
            {
                return m_DeltaRecvCounter;
            }
        }

        protected long systemTime
        {
            get
            {
                // Milliseconds from local wall-clock ticks; this class only takes differences
                // between readings.
                return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            }
        }

        protected void LogException(Exception e)
        {
            LogUtility.LogWarning(e.ToString());
        }

        protected void AddSendCounter(int num)
        {
            m_SendCounter += num;
        }

        protected void AddRecvCounter(int num)
        {
            m_RecvCounter += num;
        }

        protected void ResetBuffer()
        {
            m_CycleReadBuffer.ResetBuffer();
        }

        protected void PushMessage(BinaryPacket packet)
        {
            if (OnDecodePacket != null)
            {
                // The callback receives m_PacketMessages directly, so any messages it adds there
                // are delivered by Run.
                if (OnDecodePacket(packet, m_PacketMessages))
                {
                    AddStatFlow(packet.protocalID, packet.data.Length);
                }
            }
            else
            {
                lock (m_PacketMessages)
                {
                    m_PacketMessages.Add(packet);
                    AddStatFlow(packet.protocalID, packet.data.Length);
                }
            }
        }

        void AddStatFlow(ushort packetID, int size)
        {
            if (!m_IsLoggingPacketFlow)
            {
                return;
            }

            lock (m_PacketFlowCollection)
            {
                // Once five distinct IDs are held, further sizes are ignored until the next flush,
                // even for IDs already present.
                if (m_PacketFlowCollection.Count < 5)
                {
                    if (!m_PacketFlowCollection.ContainsKey(packetID))
                    {
                        m_PacketFlowCollection[packetID] = 0;
                    }
                    m_PacketFlowCollection[packetID] += size;
                }
            }
        }

        void FlushStatFlowResult()
        {
            if (!m_IsLoggingPacketFlow)
            {
                return;
            }

            lock (m_PacketFlowCollection)
            {
                m_PacketFlowStringBuilder.Length = 0;
                var sortedByValueDescending = m_PacketFlowCollection.OrderByDescending(a => a.Value);
                foreach (var kvp in sortedByValueDescending)
                {
                    // One line per ID with the largest total first; ID 12 with 3072 bytes gives
                    // "12:3.00KB".
                    m_PacketFlowStringBuilder.Append(string.Format("{0}:{1:N2}KB\n", kvp.Key, kvp.Value / 1024.0f));
                }
                m_LogFlow = m_PacketFlowStringBuilder.ToString();
                // Clearing here makes each logFlow cover a single window.
                m_PacketFlowCollection.Clear();
            }
        }
    }
}
