using System;
using System.Collections;
using System.Collections.Generic;
using Delegates;
using UnityEngine;

/// <summary>
/// Asks the server's IP-region lookup (GET "ipRegion?ip=" beside GameHttpManager.URL, answered
/// with a region code as plain text) and names the region through LocalResources.RegionMap.
/// Answers are kept per IP.
/// </summary>
public class RemoteIPRegionManager : MonoBehaviour
{
    static RemoteIPRegionManager ms_Inst;

    Dictionary<string, string> m_Regions = new Dictionary<string, string>();

    public static RemoteIPRegionManager Inst
    {
        get
        {
            if (ms_Inst == null)
            {
                GameObject go = new GameObject("RemoteIPRegionManager");
                DontDestroyOnLoad(go);
                ms_Inst = go.AddComponent<RemoteIPRegionManager>();
            }
            return ms_Inst;
        }
    }

    /// <summary>
    /// Calls back with the region name; empty when the lookup fails or the code is not in the map.
    /// </summary>
    public void Acquire(string ip, ObjectCallback<string> onComplete)
    {
        StartCoroutine(Lookup(ip == null ? string.Empty : ip, onComplete));
    }

    IEnumerator Lookup(string ip, ObjectCallback<string> onComplete)
    {
        string region;
        if (!m_Regions.TryGetValue(ip, out region))
        {
            Uri uri = new Uri(new Uri(GameHttpManager.Inst.URL), "ipRegion?ip=" + Uri.EscapeDataString(ip));
            WWW www = new WWW(uri.ToString());
            yield return www;
            region = string.Empty;
            if (string.IsNullOrEmpty(www.error))
            {
                region = RegionName(www.text.Trim());
                m_Regions[ip] = region;
            }
            else
            {
                Debug.LogWarning("IP region lookup failed: " + www.error);
            }
        }
        onComplete(region);
    }

    static string RegionName(string id)
    {
        foreach (RegionMapInfo info in LocalResources.RegionMap)
        {
            if (info.Id == id)
                return info.Name;
        }
        return string.Empty;
    }
}
