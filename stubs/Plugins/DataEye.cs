// Stand-in for the DataEye analytics SDK (DCAgent, DCEvent, DCReportMode): logs what it is sent and records it in DCAgent.Records.
using System.Collections.Generic;
using UnityEngine;

public enum DCReportMode { DC_AUTO_REPORT }

public class DCAgent
{
    /// <summary>Every call in order, as "name: arguments" (e.g. "onEvent: NetworkType, Wifi").</summary>
    public static readonly List<string> Records = new List<string>();
    static readonly DCAgent s_Instance = new DCAgent();

    internal static void Record(string line)
    {
        lock (Records) Records.Add(line);
        Debug.Log("DataEye " + line);
    }

    public static DCAgent getInstance() { return s_Instance; }
    public static void setReportMode(DCReportMode mode) { Record("setReportMode: " + mode); }
    public static void reportError(string title, string error) { Record("reportError: " + title + ", " + error); }
    public void initWithAppIdAndChannelId(string appId, string channelId) { Record("initWithAppIdAndChannelId: " + appId + ", " + channelId); }
}

public static class DCEvent
{
    public static void onEvent(string id) { DCAgent.Record("onEvent: " + id); }
    public static void onEvent(string id, string label) { DCAgent.Record("onEvent: " + id + ", " + label); }
}
