using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills the Text it sits on with the region of an IP address, asked through RemoteIPRegionManager.
/// </summary>
public class RemoteIPRegion : MonoBehaviour
{
    private string m_IP;

    public void SetRegion(string ip)
    {
        m_IP = ip;
        RemoteIPRegionManager.Inst.Acquire(ip, (region) =>
        {
            // Only the latest lookup fills the text, and only while the text exists.
            if (this != null && ip == m_IP)
            {
                GetComponent<Text>().text = region;
            }
        });
    }
}
