/*
 * Keeps one persistent reporter that starts DCAgent in auto-report mode with DC_APPID and the
 * bundle identifier. It sends the network type at startup, each distinct LossStat message once per
 * instance lifetime, and every ActiveStat message.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatisticsReport : MonoBehaviour {

    public string DC_APPID = string.Empty;

    public static StatisticsReport Inst;

    void Awake() {
        // A later copy destroys its own GameObject, so Inst stays the first one, which survives
        // scene loads.
        if (Inst != null) {
            Destroy(gameObject);
            return;
        }

        Inst = this;

        DontDestroyOnLoad(gameObject);

        DCAgent.setReportMode(DCReportMode.DC_AUTO_REPORT);//直接上报
        DCAgent.getInstance().initWithAppIdAndChannelId(DC_APPID, Application.bundleIdentifier);

        ReportNetworkType();
        LossStat("Begin");
    }

    void ReportNetworkType() {
        var networkKind = Application.internetReachability;
        // Only LAN, reported as Wifi, and carrier data, reported as 4G, send an event; no
        // connection sends nothing.
        if (networkKind == NetworkReachability.ReachableViaLocalAreaNetwork) {
            DCEvent.onEvent("NetworkType", "Wifi");
        }
        if (networkKind == NetworkReachability.ReachableViaCarrierDataNetwork) {
            DCEvent.onEvent("NetworkType", "4G");
        }
    }

    HashSet<string> m_LossTable = new HashSet<string>();

    public void LossStat(string msg) {
        if (!m_LossTable.Contains(msg)) {
            m_LossTable.Add(msg);
            DCEvent.onEvent("LossStat_" + msg);
        }
    }

    public void ActiveStat(string msg) {
        DCEvent.onEvent("ActiveStat", msg);
    }
}
