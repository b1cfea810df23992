using System;

/// <summary>
/// Server time in Unix seconds: the local UTC clock moved by the offset learnt at login.
/// </summary>
public static class UtcTimeStamp
{
    static long ms_Offset;

    static long LocalSeconds
    {
        get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
    }

    public static int ServerTimeStamp
    {
        set { ms_Offset = value - LocalSeconds; }
    }

    public static int Seconds
    {
        get { return (int)(LocalSeconds + ms_Offset); }
    }

    /// <summary>
    /// Start of the current UTC day in server time.
    /// </summary>
    public static int m_TodayStamp
    {
        get
        {
            int now = Seconds;
            return now - now % 86400;
        }
    }
}
