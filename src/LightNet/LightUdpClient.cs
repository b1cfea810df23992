/*
 * Sends and receives packets over one UDP socket with the same 10-byte header as TCP, except that
 * the last 4 bytes carry a per-client send counter. On receipt, a packet whose counter is below
 * the highest one accepted so far is dropped. Connect starts a receive loop that reissues itself
 * after each datagram, even after errors, until Close sets _disposed.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace LightNet
{
	public class LightUdpClient : LightClient
	{
		const        int         cPacketHeaderLength = 10;
		UdpClient  _client;
		IPEndPoint  _addr;
		bool         _disposed;

		byte[]       _header = new byte[cPacketHeaderLength];

		/// <summary>
		/// _udpCounter numbers outgoing packets and _recvCounter holds the highest incoming counter
		/// accepted; Initialize resets both to 0.
		/// </summary>
		uint  _udpCounter;
		uint  _recvCounter;


		public LightUdpClient()
		{
		}

		public override void Initialize(int receiveBufferSize, int maxPacketSize,int simulateLag)
		{
			_udpCounter     = 0;
			_recvCounter    = 0;
			base.Initialize(receiveBufferSize, maxPacketSize, simulateLag);
		}

		public void Close()
		{
			if (_client != null)
			{
				_client.Close();
				_client = null;
				_disposed = true;
			}
		}

		private BinaryWriterCache.Writer CreateBuffer(BinaryPacket packet)
		{
			byte[] msg = packet.data;
			int length = packet.Length + cPacketHeaderLength;
			BinaryWriterCache.Writer writer = BinaryWriterCache.Acquire(length);
			writer.writer.Write(packet.protocalID);
			writer.writer.Write(length);
			writer.writer.Write(_udpCounter);
			_udpCounter++;
			writer.writer.Write(msg, 0, packet.Length);

			return writer;
		}

		protected void AssemblePacket(byte[] buffer, int size)
		{
			m_CycleReadBuffer.WriteBytes(buffer, size);

			while (true)
			{
				if (m_CycleReadBuffer.GetBufferLength() < cPacketHeaderLength)
				{
					break;
				}
				m_CycleReadBuffer.AccessBytes(_header, cPacketHeaderLength);
				
				int packetSize = BitConverter.ToInt32(_header, 2) - cPacketHeaderLength;
				
				if (packetSize < 0 || packetSize > maxDataLength)
				{
					LogUtility.LogWarning(string.Format("Reset buffer, dataLen {0} invalid", packetSize));
					m_CycleReadBuffer.ResetBuffer();
					break;
				}
				if (m_CycleReadBuffer.GetBufferLength() < cPacketHeaderLength + packetSize)
				{
					break;
				}

				BinaryPacket packet = new BinaryPacket();
				packet.protocalID = BitConverter.ToUInt16(_header, 0);
				//Udp Counter  discard old packet .如果需要可靠UDP，收到小计数包的时候，需要建立索引
				uint counter = BitConverter.ToUInt32(_header, 6);
                // With 7 already accepted, a packet counted 5 is skipped and one counted 7 or more
                // is accepted.
                if (counter < _recvCounter)
                {
					LogUtility.LogWarning(string.Format("Old data, discard ", packetSize));
					m_CycleReadBuffer.SkipBytes(cPacketHeaderLength + packetSize);
					// Parsing stops after skipping a stale packet; any bytes after it wait in the
					// buffer until the next datagram arrives.
					break;
                }
                else
                {
					_recvCounter = counter;
                }

				m_CycleReadBuffer.SkipBytes(cPacketHeaderLength);
				
				packet.data = new byte[packetSize];
				packet.Length = packetSize;
				m_CycleReadBuffer.ReadBytes(packet.data, packetSize);
				
				PushMessage(packet);
			}
			
			m_CycleReadBuffer.CompactBuffer();
		}

		public override void Connect(IPAddress ip,int port)
		{
			_client = new UdpClient(ip.AddressFamily);
			// Connecting a UdpClient sets its default remote endpoint, so Send needs no address.
			_client.Connect(ip,port);
			_addr = _client.Client.RemoteEndPoint as IPEndPoint;
            
			LogUtility.Log("=========================UCP Local===================\n" + _client.Client.LocalEndPoint);
			LogUtility.Log("=========================UCP Remote===================\n" + _addr);

			_disposed = false;

			ReceiveAsync(_client);
		}

		public override void Send(BinaryPacket packet)
		{
			try
			{
				var buffer = CreateBuffer(packet);
				try
				{
					_client.Send(buffer.data, buffer.length);
					AddSendCounter(buffer.length);
				}
				finally
				{
					BinaryWriterCache.Release(buffer);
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
				_client.Send(buffer,buffer.Length);
				AddSendCounter(buffer.Length);
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}

		private void ReceiveAsync(UdpClient udpClient)
		{
			try
			{
				udpClient.BeginReceive(new AsyncCallback(ReceiveCallback), udpClient);
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}

		private void ReceiveCallback(IAsyncResult ar)
		{
			try
			{
				if (_disposed)
				{
					return;
				}
				UdpClient client = ar.AsyncState as UdpClient;
				// EndReceive overwrites _addr with the sender's endpoint.
				byte[] bytes = client.EndReceive(ar, ref _addr);
				AssemblePacket(bytes, bytes.Length);
				// The next receive is started only after the datagram has been copied into the
				// cycle buffer.
				ReceiveAsync(client);
				AddRecvCounter(bytes.Length);
			}
			catch (Exception e)
			{
				LogException(e);
				// A failed receive or packet must not end receiving.
				ReceiveAsync(ar.AsyncState as UdpClient);
			}
		}

	}
}
