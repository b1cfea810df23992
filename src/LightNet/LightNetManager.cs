/*
 * Connects a Unity scene to a server over TCP, plus UDP when a UDP port is given, and hands each
 * decoded message to registered listeners by reflection. Awake maps every parameter type of T's
 * own one-parameter public methods to that method, and OnReceiveMessage uses this map to dispatch.
 * Connect either parses the host as an address or resolves it through DNS on a background
 * callback; that callback only raises a flag, so Update builds the clients on the main thread.
 * Each frame Update calls Run on both clients, and their callbacks fan out to the listener list.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace LightNet
{
	/// <summary>
	/// Net Message Manager
	/// </summary>
	public class LightNetManager<T> : MonoBehaviour where T : LightNetBehaviour
	{
		/// <summary>
		/// Passed with the sizes below to each client's Initialize; changes apply only to clients
		/// created afterwards in OnDNSResolved or CreateUdpClient.
		/// </summary>
		public         int SimulateLag;
		/// <summary>
		/// Receive buffer size for both clients; the TCP client also uses it for its socket send
		/// and receive buffer sizes.
		/// </summary>
		public         int NetBufferSize = 8192;
		public         int MaxTcpPacketSize = 131072;
		public         int MaxUdpPacketSize  = 4096;

		private LightTcpClient               m_TcpClient;
		private LightUdpClient               m_UdpClient;
		private IPAddress                    m_IP;
		private string                       m_Host;
		private int                          m_Port;
		private int                          m_PortUdp;
		private bool                         m_EnableStatFlow;
		private bool                         m_DNSResolved;
		private List<T>                      m_Listeners     = new List<T>();
		/// <summary>
		/// Filled once in Awake; OnReceiveMessage looks up the runtime type of each message here.
		/// </summary>
		private Dictionary<Type, MethodInfo> m_MessageType2Callback = new Dictionary<Type, MethodInfo>();
		/// <summary>
		/// One argument array reused for every MethodInfo.Invoke call, so dispatching a message
		/// allocates no new array.
		/// </summary>
		private object[]                     m_CachedParams         = new object[1];

		protected void Awake()
		{
			Type classType = typeof(T);
			// DeclaredOnly limits the scan to T's own public instance methods; methods inherited
			// from LightNetBehaviour are not registered.
			MethodInfo[] methods = classType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
			foreach (MethodInfo methodInfo in methods)
			{
				ParameterInfo[] parameterInfos = methodInfo.GetParameters();
				//单参数消息处理接口
				if (parameterInfos.Length == 1)
				{
					// Dictionary.Add throws if two of T's methods take the same parameter type, so
					// each message type may have only one handler on T.
					m_MessageType2Callback.Add(parameterInfos[0].ParameterType, methodInfo);
				}
			}
		}

		private void OnDestroy()
		{
			Disconnect();
		}

		private void Update()
		{
			// Set by OnGetHostEntryCallback on another thread; handling it here creates the
			// clients and raises listener callbacks on the main thread.
			if (m_DNSResolved)
			{
				OnDNSResolved();
				m_DNSResolved = false;
			}

			if (m_TcpClient != null)
			{
				m_TcpClient.Run();
			}
			if (m_UdpClient != null)
			{
				m_UdpClient.Run();
			}
		}


		/// <summary>
		/// These helpers give zero or an empty string for a missing client, so the totals work
		/// before Connect and after Disconnect.
		/// </summary>
		private int GetSendRate(LightClient client)
		{
			return client == null ? 0 : client.sendSpeed;
		}

		private int GetRecvRate(LightClient client)
		{
			return client == null ? 0 : client.recvSpeed;
		}

		private string GetStateFlow(LightClient client)
		{
			return client == null ? string.Empty : client.logFlow;
		}

		private void SetStateFlow(LightClient client, bool value)
		{
			if (client != null)
			{
				client.isLoggingPacketFlow = value;
			}
		}


		/// <summary>
		/// 发送字节
		/// </summary>
		public int TotalSendBytes
		{
			// Adds the sendSpeed values of both clients; an absent client counts as 0.
			get { return GetSendRate(m_TcpClient) + GetSendRate(m_UdpClient); }
		}

		/// <summary>
		/// 接收字节
		/// </summary>
		public int TotalRecvBytes
		{
			get { return GetRecvRate(m_TcpClient) + GetRecvRate(m_UdpClient); }
		}

		public string TotalStateFlow
		{
			get { return string.Format("=====TCP=====\n{0}=====UDP=====\n{1}", GetStateFlow(m_TcpClient), GetStateFlow(m_UdpClient)); }
		}

		/// <summary>
		/// 开启统计数据流
		/// </summary>
		public bool EnableStatFlow
		{
			get
			{
				return m_EnableStatFlow; 
			}
			// Stored as well as pushed to the clients; clients created later by OnDNSResolved or
			// CreateUdpClient take the stored value.
			set
			{
				SetStateFlow(m_TcpClient, value);
				SetStateFlow(m_UdpClient, value);
				m_EnableStatFlow = value;
			}
		}

		public bool Connected
		{
			// Reflects only the TCP client; the UDP client has no effect on this.
			get { return m_TcpClient != null && m_TcpClient.IsConnected; }
		}

		public bool ReConnecting
		{
			get { return m_TcpClient != null && m_TcpClient.ReConnecting; }
		}

		public string Host
		{
			get { return m_Host; }
		}

		public int Port
		{
			get { return m_Port; }
		}

		/// <summary>
		/// Add Net Message Listener
		/// </summary>
		/// <param name="listener"></param>
		public void AddListener(T listener)
		{
			m_Listeners.Add(listener);
		}

		/// <summary>
		/// Remove Net Message Listener
		/// </summary>
		/// <param name="listener"></param>
		public void RemoveListener(T listener)
		{
			m_Listeners.Remove(listener);
		}
		
		/// <summary>
		/// A portudp of 0 means no UDP client is created. Calling Connect again replaces the
		/// existing TCP client in OnDNSResolved.
		/// </summary>
		public void Connect(string host,int port,int portudp = 0)
		{
			m_Host    = host;
			m_Port    = port;
			m_PortUdp = portudp;
			if (IPAddress.TryParse(host, out m_IP))
			{
				OnDNSResolved();
			}
			else
			{
				Dns.BeginGetHostEntry(m_Host, OnGetHostEntryCallback, null);
				Debug.Log("Resolving Dns " + m_Host);
			}
		}
		
		private void OnGetHostEntryCallback(IAsyncResult ar)
		{
			try
			{
				var entry   = Dns.EndGetHostEntry(ar);
				// Only the first resolved address is used.
				m_IP        = entry.AddressList[0];
			}
			catch (Exception e)
			{
				// m_IP stays null, so the connect in OnDNSResolved fails and listeners see a
				// disconnect.
				Debug.LogWarning(e.Message);
			}
			// Set even when resolution fails, so Update still runs OnDNSResolved and listeners
			// learn of the failure.
			m_DNSResolved = true;
		}
		
		private void OnDNSResolved()
		{
			try
			{
				if (m_TcpClient != null)
				{
					// Closed with false so replacing a client does not raise OnDisconnected to
					// listeners.
					m_TcpClient.Close(false);
				}
				m_TcpClient = new LightTcpClient();
				SetStateFlow(m_TcpClient, m_EnableStatFlow);
				m_TcpClient.OnConnected = OnConnected;
				m_TcpClient.OnClosed    = OnDisconnected;
				m_TcpClient.OnReConnected = OnReConnected;
				m_TcpClient.OnDecodePacket = (BinaryPacket packet, List<object> receiveMessageList)=>
				{
					// TCP decoding passes udp false, so messages of a UdpCmdOrRpc type that arrive
					// over TCP are dropped.
					return OnDecodePacket(packet, receiveMessageList, false);
				};
				m_TcpClient.OnReceiveMessage = OnReceiveMessage;
				
				m_TcpClient.Initialize(NetBufferSize, MaxTcpPacketSize, SimulateLag);

				m_TcpClient.Connect(m_IP, m_Port);

				// The TCP connect is asynchronous, so the UDP client is created without waiting
				// for it to finish.
				CreateUdpClient();

				Debug.Log("Connecting to " + m_IP + ":" + m_Port);
			}
			catch (Exception e)
			{
				Debug.LogWarning(e.Message);
				// Any setup failure, including a null m_IP, is reported to listeners as a
				// disconnect.
				OnDisconnected();
			}
		}

		
		private void CreateUdpClient()
		{
			// UDP is set up only when a UDP port was given and an address is known.
			if (m_PortUdp != 0 && m_IP != null)
			{
				if (m_UdpClient != null)
				{
					m_UdpClient.Close();
				}
				
				m_UdpClient = new LightUdpClient();
				SetStateFlow(m_UdpClient, m_EnableStatFlow);
				m_UdpClient.Initialize(NetBufferSize, MaxUdpPacketSize, SimulateLag);
				m_UdpClient.OnDecodePacket = (BinaryPacket packet, List<object> receiveMessageList)=>
				{
					return OnDecodePacket(packet, receiveMessageList, true);
				};
				
				m_UdpClient.OnReceiveMessage = OnReceiveMessage;
				
				m_UdpClient.Connect(m_IP, m_PortUdp);
			}
		}

		/// <summary>
		/// Disconnect 断开连接
		/// </summary>
		public void Disconnect()
		{
			if (m_TcpClient != null)
			{
				// Close with its default argument raises OnClosed, which is OnDisconnected, so
				// listeners are notified here and on OnDestroy.
				m_TcpClient.Close();
				m_TcpClient = null;
			}
			if (m_UdpClient != null)
			{
				m_UdpClient.Close();
				m_UdpClient = null;
			}
		}

		public void Send<M>(M message) where M : CmdOrRpc
		{
			// Routing goes by the message's runtime type; a UdpCmdOrRpc sent with no UDP client is
			// dropped, not sent over TCP.
			UdpCmdOrRpc udpMessage = message as UdpCmdOrRpc;
			if (udpMessage != null)
			{
				if (m_UdpClient != null)
				{
					BinaryPacket binaryPack = LightMessageEncoder.PackMessage(message);
					m_UdpClient.Send(binaryPack);
				}
			}
			else
			{
				if (m_TcpClient != null)
				{
					BinaryPacket binaryPack = LightMessageEncoder.PackMessage(message);
					m_TcpClient.Send(binaryPack);
				}
			}
		}

		/// <summary>
		/// Raw sends write the buffer as is, with no encoding or header.
		/// </summary>
		public void SendRawUdp(byte[] buffer)
		{
			if (m_UdpClient!= null)
			{
				m_UdpClient.SendRaw(buffer);
			}
		}

		public void SendRawTcp(byte[] buffer)
		{
			if (m_TcpClient!= null)
			{
				m_TcpClient.SendRaw(buffer);
			}
		}
		
		private void ValidateListeners()
		{
			// The index moves on only when nothing was removed, so the entry that slides into slot
			// i is checked too.
			for (int i = 0; i < m_Listeners.Count; )
			{
				T listener = m_Listeners[i];
				// Casting to UnityEngine.Object uses Unity's equality, under which a destroyed
				// component equals null, so destroyed listeners are removed.
				if ((UnityEngine.Object)listener == null)
				{
					m_Listeners.RemoveAt(i);
				}
				else
				{
					++i;
				}
			}
		}
		
		private void OnConnected()
		{
			ValidateListeners();
			
			for (int i = 0; i < m_Listeners.Count; ++i)
			{
				m_Listeners[i].OnConnected();
			}
		}
		
		private void OnDisconnected()
		{
			ValidateListeners();
			
			for (int i = 0; i < m_Listeners.Count; ++i)
			{
				m_Listeners[i].OnDisconnected();
			}
		}

		private void OnSystemError(int err)
		{
			ValidateListeners();
			
			for (int i = 0; i < m_Listeners.Count; ++i)
			{
				m_Listeners[i].OnSystemError(err);
			}
		}

		private void OnReConnected()
		{
			Debug.Log("ReConnected");
			// The UDP client is rebuilt before listeners hear OnReConnected, so they can send over
			// UDP straight away.
			CreateUdpClient();
			ValidateListeners();
			for (int i = 0; i < m_Listeners.Count; ++i)
			{
				m_Listeners[i].OnReConnected();
			}
		}

		/// <summary>
		/// Returns true only when a new message is appended. A discardable type replaces an earlier
		/// queued message of the same type in place: with [A1, B] queued, a discardable A2 gives
		/// [A2, B] and returns false. A message whose kind (UdpCmdOrRpc or not) does not match the
		/// channel is dropped. A failed decode appends null.
		/// </summary>
		private bool OnDecodePacket(BinaryPacket packet, List<object> receiveMessageList, bool udp)
		{
			object msg = LightMessageDecoder.UnPackMessage(packet);
			lock (receiveMessageList)
			{
				if (msg != null)
				{
					Type t = msg.GetType();
					if (LightMessageRegister.MessageDiscardable[t])
					{
						int count = receiveMessageList.Count;
						for (int i = 0; i < count; i++)
						{
							object item = receiveMessageList[i];
							if (item != null)
							{
								Type itemType = item.GetType();

								if (itemType == t)
								{
									receiveMessageList[i] = msg;
									return false;
								}
							}
						}
					}

					UdpCmdOrRpc message = msg as UdpCmdOrRpc;
					bool isUdp = (message != null);
					// Drops messages that came over the other transport from the one their type
					// belongs to.
					if (isUdp != udp)
					{
						return false;
					}
					receiveMessageList.Add(msg);
					return true;
				}
				else
				{
					// The null entry later reaches OnReceiveMessage, which reports it as system
					// error 1001.
					receiveMessageList.Add(null);
					return false;
				}
			}
		}

		/// <summary>
		/// Null messages raise error 1001 and types with no handler on T raise 1000; otherwise the
		/// handler is invoked once per listener, in list order.
		/// </summary>
		protected void OnReceiveMessage(object msg)
		{
			ValidateListeners();
			
			if (null == msg)
			{
				Debug.LogWarning("Unkown Message from Server");
				OnSystemError(1001);
				return;
			}
			
			Type t = msg.GetType();
			
			if (!m_MessageType2Callback.ContainsKey(t))
			{
				Debug.LogWarning("Unkown Message:" + t.Name);
				OnSystemError(1000);
				return;
			}

			MethodInfo mi = m_MessageType2Callback[t];
			m_CachedParams[0] = msg;
			for (int i = 0; i < m_Listeners.Count; ++i)
			{
				T listener = m_Listeners[i];
				
				mi.Invoke(listener, m_CachedParams);
			}
		}
	}
}
