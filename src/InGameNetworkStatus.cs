/*
 * Shows a network-quality icon during multiplayer play. Each frame it turns the reported ping into
 * a sprite index using the thresholds in m_Threshold. It picks the carrier-data or Wi-Fi sprite
 * set from the reachability read at Start and again in OnReConnected. While the scene is missing
 * or reconnecting, the icon and the wait marker are hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class InGameNetworkStatus : GameNetBehaviour
{
	public Image m_NetworkImg;
	public int[] m_Threshold;
	public Sprite[] m_NetworkStatesWifi;
	public Sprite[] m_NetworkStatesGPS;
	public GameObject m_Wait;

	private NetworkReachability m_NetStatus;

	private void Start ()
	{
		m_NetworkImg.enabled = false;
		m_NetStatus = Application.internetReachability;
	}

	private void Update ()
	{
		if (InGameSceneMP.Inst == null || InGameSceneMP.Inst.m_ReConnecting)
		{
			m_NetworkImg.enabled = false;

			if (m_Wait != null)
			{
				m_Wait.SetActive(false);
			}
		}
		else
		{
			m_NetworkImg.enabled = true;

			int netIndex = 0;
			int currLatency = InGameReport.Inst.PingLength;
			// The index is the first threshold the latency is below, or m_Threshold.Length if none
			// is, so each sprite array needs one more entry than the thresholds. With {100, 200},
			// a ping of 150 gives 1 and a ping of 250 gives 2.
			for (; netIndex < m_Threshold.Length; ++netIndex)
			{
				if (currLatency < m_Threshold[netIndex])
				{
					break;
				}
			}
			
			if (m_NetStatus == NetworkReachability.ReachableViaCarrierDataNetwork)
			{
				m_NetworkImg.sprite = m_NetworkStatesGPS[netIndex];
			}
			else
			{
				m_NetworkImg.sprite = m_NetworkStatesWifi[netIndex];
			}

			if (m_Wait != null)
			{
				// The wait marker shows only when the ping passed every threshold, never when the
				// threshold array is empty.
				bool waiting = netIndex > 0 && netIndex >= m_Threshold.Length;
				m_Wait.SetActive(waiting);
			}
		}
	}

	public override void OnReConnected()
	{
		m_NetStatus = Application.internetReachability;
	}
}
