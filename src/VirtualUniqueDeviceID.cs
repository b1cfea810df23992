using System;
using UnityEngine;

/// <summary>
/// This device's id: made once and kept in PlayerPrefs, so it survives restarts.
/// </summary>
public static class VirtualUniqueDeviceID
{
    const string Key = "VirtualUniqueDeviceID";
    static string ms_Current;

    public static string current
    {
        get
        {
            if (string.IsNullOrEmpty(ms_Current))
            {
                ms_Current = PlayerPrefs.GetString(Key);
                if (string.IsNullOrEmpty(ms_Current))
                {
                    ms_Current = Guid.NewGuid().ToString("N");
                    PlayerPrefs.SetString(Key, ms_Current);
                    PlayerPrefs.Save();
                }
            }
            return ms_Current;
        }
    }
}
