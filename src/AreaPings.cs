using GameMessages;

/// <summary>
/// Picks the game server area to connect to by the pings in GameRuntimeMP.AreaPings.
/// </summary>
public static class AreaPings
{
    /// <summary>
    /// The area with the lowest known ping; the first one when no ping is known.
    /// </summary>
    public static AreaIP FindBestAreaIP(AreaIP[] areaIPs)
    {
        AreaIP best = areaIPs[0];
        int bestPing = int.MaxValue;
        for (int i = 0; i < areaIPs.Length; ++i)
        {
            int ping;
            if (GameRuntimeMP.AreaPings.TryGetValue(areaIPs[i].areaID, out ping) && ping >= 0 && ping < bestPing)
            {
                best = areaIPs[i];
                bestPing = ping;
            }
        }
        return best;
    }
}
