/*
 * Keeps a single instance across scene loads and reports errors, asserts and exceptions from the
 * Unity log to DCAgent.reportError and LocalPlayerDatabase.ReportEvent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;
using String = System.String;

public class ErrorLogger : MonoBehaviour {

    public static ErrorLogger Inst;

    static HashSet<string> ms_Exceptions = new HashSet<string>();

    private void Awake()
    {
        if(Inst != null)
        {
            // A later copy destroys itself before subscribing, so each log entry is reported only
            // once.
            Destroy(gameObject);
            return;
        }
        Inst = this;
        Application.logMessageReceived += OnLogMessageReceived;
        DontDestroyOnLoad(gameObject);
    }

    void OnLogMessageReceived(string condition, string stackTrace, LogType logType)
    {
        if (logType != LogType.Warning && logType != LogType.Log && ms_Exceptions.Contains(stackTrace) == false)
        {
            DCAgent.reportError(condition, stackTrace);
            // The static set limits reporting to once per distinct stack trace for the life of the
            // process.
            ms_Exceptions.Add(stackTrace);
            LocalPlayerDatabase.ReportEvent(GameMessages.Event.ERROR_QUIT, condition, stackTrace);
        }
    }
}
