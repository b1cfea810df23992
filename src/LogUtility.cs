/*
 * Passes LightNet log messages straight on to Unity's Debug log.
 */
using UnityEngine;

public static class LogUtility
{
    public static void LogWarning(string message)
    {
        UnityEngine.Debug.LogWarning(message);
    }

    public static void Log(string message)
    {
        UnityEngine.Debug.Log(message);
    }
}
