/*
 * Sends and receives packets over one TCP connection, framing each with a 10-byte header: a 2-byte
 * protocol ID, a 4-byte total length, and a 4-byte CRC32 of the payload seeded with a send
 * counter. Socket callbacks run on other threads and only queue events or set flags; Run, called
 * from the owner's Update, reconnects and drains the queue into OnConnected, OnReConnected or
 * Close. A failed receive sets m_ReConnectError, and Run then starts a new connect at most once
 * per 1000 ms until one succeeds, which raises OnReConnected.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

namespace LightNet
{
	public class LightTcpClient : LightClient
	{
		const        int                    cPacketHeaderLength = 10;
		public       Delegates.VoidCallback OnConnected;
		public       Delegates.VoidCallback OnClosed;
		public       Delegates.VoidCallback OnReConnected;
		TcpClient                m_Client;
		byte[]                   receiveBuffer;
		IPAddress                m_Ip;
		int                      m_Port;
		/// <summary>
		/// Set when the socket is closed so a read callback still pending on the old socket returns
		/// without touching it; cleared on each successful connect.
		/// </summary>
		bool                     ResetNetwork =false;
		long                     LastreConnectTime;
		bool                     m_ReConnecting;
		bool                     m_ReConnectError;
		/// <summary>
		/// A byte, so it wraps from 255 to 0; reset to 0 by Initialize and by each reconnect
		/// attempt.
		/// </summary>
		byte                     m_SendCounter;
		byte[]                   m_Header = new byte[cPacketHeaderLength];
		/// <summary>
		/// Filled by socket callback threads through PushEvent and emptied by Run, both under a
		/// lock on the queue.
		/// </summary>
		Queue<EventType>         m_Events    = new Queue<EventType>();


		public LightTcpClient()
		{
		}

		public override void Initialize(int receiveBufferSize, int maxPacketSize,int simulateLag)
		{
			receiveBuffer = new byte[receiveBufferSize];
			m_SendCounter = 0;
			base.Initialize(receiveBufferSize, maxPacketSize, simulateLag);
		}

		private TcpClient CreateClient(AddressFamily family)
		{
			// NoDelay turns off Nagle's algorithm so small packets go out at once; the socket
			// buffers match the receive buffer size.
			return new TcpClient(family)
			       {
				       NoDelay           = true, 
				       ReceiveBufferSize = receiveBuffer.Length, 
				       SendBufferSize    = receiveBuffer.Length
			       };
		}

		private BinaryWriterCache.Writer CreateBuffer(BinaryPacket packet)
		{
			byte[]               msg    = packet.data;
			int                  length = packet.Length + cPacketHeaderLength;
			BinaryWriterCache.Writer   writer = BinaryWriterCache.Acquire(length);
			writer.writer.Write(packet.protocalID);
			// The length field counts the header too: a 20-byte payload is written as 30.
			writer.writer.Write(length);
			uint crc32 = CRC.crc32(msg, packet.Length, true, m_SendCounter);
			writer.writer.Write(crc32);
			// The counter advances once per framed packet, after its value has gone into the CRC.
			m_SendCounter++;
			writer.writer.Write(msg, 0, packet.Length);

			return writer;
		}

		/// <summary>
		/// Appends the chunk to the cycle buffer and pulls out every whole packet it now holds. The
		/// header is only peeked, so a packet whose body has not fully arrived stays buffered for
		/// the next chunk.
		/// </summary>
		protected void AssemblePacket(byte[] buffer, int size)
		{
			m_CycleReadBuffer.WriteBytes(buffer, size);

			while (true)
			{
				if (m_CycleReadBuffer.GetBufferLength() < cPacketHeaderLength)
				{
					break;
				}
				m_CycleReadBuffer.AccessBytes(m_Header, cPacketHeaderLength);
				
				// Turns the total length back into the payload size: a field of 30 gives 20.
				int packetSize = BitConverter.ToInt32(m_Header, 2) - cPacketHeaderLength;
				
				if (packetSize < 0 || packetSize > maxDataLength)
				{
					LogUtility.LogWarning(string.Format("Reset buffer, dataLen {0} invalid", packetSize));
					// A length outside 0..maxDataLength drops all buffered bytes rather than
					// trying to find the next header.
					m_CycleReadBuffer.ResetBuffer();
					break;
				}
				if (m_CycleReadBuffer.GetBufferLength() < cPacketHeaderLength + packetSize)
				{
					break;
				}

				BinaryPacket packet = new BinaryPacket();
				packet.protocalID = BitConverter.ToUInt16(m_Header, 0);

				m_CycleReadBuffer.SkipBytes(cPacketHeaderLength);
				
				packet.data = new byte[packetSize];
				packet.Length = packetSize;
				m_CycleReadBuffer.ReadBytes(packet.data, packetSize);
				
				PushMessage(packet);
			}
			
			m_CycleReadBuffer.CompactBuffer();
		}

		/// <summary>
		/// Clearing m_Ip afterwards stops TryReConnect, so a closed client never reconnects on its
		/// own.
		/// </summary>
		public void Close(bool raiseOnClosed = true)
		{
			CloseInternal();

			if (raiseOnClosed && OnClosed != null)
			{
				OnClosed();
			}

			m_Ip = null;
			m_Port = 0;
			m_ReConnecting = false;
			m_ReConnectError = false;
		}

		private void CloseInternal()
		{
			if (m_Client !=null)
			{
				m_Client.Close();
				m_Client = null;
				ResetNetwork =true;
			}
		}

		public override void Run()
		{
			// Reconnect attempts are throttled to one per second (1000 ms of systemTime).
			TryReConnect();
			
			base.Run();

			lock (m_Events)
			{
				while (m_Events.Count > 0)
				{
					InvokeEvent(m_Events.Dequeue());
				}
			}
		}

		public bool IsConnected
		{
			get { return m_Client != null && m_Client.Connected; }
		}

		/// <summary>
		/// From a receive error until a reconnect attempt succeeds.
		/// </summary>
		public bool ReConnecting
		{
			get { return m_ReConnecting || m_ReConnectError; }
		}

		/// <summary>
		/// Connects asynchronously; the outcome reaches the owner through the event queue on a
		/// later Run.
		/// </summary>
		public override void Connect(IPAddress ip, int port)
		{
			m_Ip = ip;
			m_Port = port;
			 m_Client = CreateClient(ip.AddressFamily);
			 m_Client.BeginConnect(ip, port, new AsyncCallback(ConnectCallback), m_Client);
		}

		private void ConnectCallback(IAsyncResult ar)
		{
			try
			{
				TcpClient client = ar.AsyncState as TcpClient;
				client.EndConnect(ar);
				ResetNetwork =false;
				LogUtility.Log("=========================TCP Local===================\n" + m_Client.Client.LocalEndPoint);
				LogUtility.Log("=========================TCP Remote===================\n" + m_Client.Client.RemoteEndPoint);
				PushEvent(EventType.OnConnected);
				ReceiveAsync(client);
			}
			catch (Exception e)
			{
				LogException(e);
				// A failed connect queues OnClose, which Run turns into Close() and so into
				// OnClosed.
				PushEvent(EventType.OnClose);
			}
			
		}

		private void TryReConnect()
		{
			lock (this)
			{
				// Goes ahead only in the error state and when no attempt is already in flight.
				if (!m_ReConnectError || m_ReConnecting)
				{
					return;
				}
				if (null == m_Ip)
				{
					return;
				}
				// With the last attempt at 5000 ms, a call at 5600 returns here and one at 6000
				// tries again.
				if (systemTime - LastreConnectTime < 1000)
				{
					return;
				}

				LastreConnectTime = systemTime;
				m_ReConnecting = true;
				m_SendCounter = 0;
				ResetBuffer();
				// Closing first sets ResetNetwork, so a read still pending on the old socket is
				// ignored.
				CloseInternal();

				m_Client = CreateClient(m_Ip.AddressFamily);
				m_Client.BeginConnect(m_Ip, m_Port, new AsyncCallback(ReConnectCallback), m_Client);
				
				LogUtility.LogWarning("TryReConnecting");
			}
		}

		private void ReConnectCallback(IAsyncResult ar)
		{
			lock (this)
			{
				try
				{
					TcpClient client = ar.AsyncState as TcpClient;
					client.EndConnect(ar);
					ResetNetwork = false;
					PushEvent(EventType.OnReConnected);
					m_ReConnecting = false;
					m_ReConnectError = false;
					ReceiveAsync(client);
				}
				catch (Exception e)
				{
					LogException(e);
					m_ReConnecting = false;
					// Keeps the error state, so the next Run retries once the 1000 ms throttle
					// allows.
					m_ReConnectError = true;
				}
			}
		}

		public override void Send(BinaryPacket packet)
		{
			try
			{
				// Sends are dropped while reconnecting; exceptions are logged, not rethrown.
				if (!m_ReConnectError)
				{
					BinaryWriterCache.Writer buffer = CreateBuffer(packet);
					try
					{
						m_Client.GetStream().Write(buffer.data, 0, buffer.length);
						AddSendCounter(buffer.length);
					}
					finally
					{
						// The writer goes back to the cache even when the stream write throws.
						BinaryWriterCache.Release(buffer);
					}
				}
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}

		public override void SendRaw(byte[] buffer)
		{
			try
			{
				if (!m_ReConnectError)
				{
					m_Client.GetStream().Write(buffer, 0, buffer.Length);
					AddSendCounter(buffer.Length);
				}
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}

		private void ReceiveAsync(TcpClient tcpClient)
		{
			try
			{
				if (!m_ReConnectError)
				{
					tcpClient.GetStream().BeginRead(receiveBuffer, 0, receiveBuffer.Length, new AsyncCallback(ReceiveCallback), tcpClient);
				}
			}
			catch (Exception e)
			{
				LogException(e);
				m_ReConnectError = true;
			}
		}

		private void ReceiveCallback(IAsyncResult ar)
		{
			try
			{
				if (ResetNetwork)
					return;
				TcpClient client = ar.AsyncState as TcpClient;
				int size = client.GetStream().EndRead(ar);
				
				if (size > 0)
				{
					AssemblePacket(receiveBuffer, size);
					// receiveBuffer is reused, so the next read starts only after AssemblePacket
					// has copied this chunk into the cycle buffer.
					ReceiveAsync(client);
					AddRecvCounter(size);
				}
				else
				{
					// A zero-byte read means the peer closed the connection; this closes the
					// client instead of reconnecting.
					PushEvent(EventType.OnClose);
				}
			}
			catch (Exception e)
			{
				LogException(e);
				// A read failure starts the reconnect cycle driven by TryReConnect.
				m_ReConnectError = true;
			}
		}

		private void PushEvent(EventType type)
		{
			lock (m_Events)
			{
				m_Events.Enqueue(type);
			}
		}

		private void InvokeEvent(EventType type)
		{
			switch (type)
			{
				case EventType.OnConnected:
				{
					if (OnConnected != null)
					{
						OnConnected();
					}
				}
				break;
				case EventType.OnReConnected:
				{
					if (OnReConnected != null)
					{
						OnReConnected();
					}
				}
				break;
				case EventType.OnClose:
				{
					// Close with its default argument, so OnClosed is raised.
					Close();
				}
				break;
			}
		}
		
		private enum EventType
		{
			OnConnected,
			OnClose,
			OnReConnected
		}
	}
}
