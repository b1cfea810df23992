// Stands in for the IP-region lookup service the game asks (GET ipRegion?ip=…, a region code as plain text).
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class LobbyServer
    {
        /// <summary>IP prefix to region code (Id of src/Resources/Tables/RegionMap.csv); the longest prefix wins.</summary>
        static readonly Dictionary<string, string> Regions = new Dictionary<string, string>
        {
            { "127.", "440300" }, { "10.", "440100" }, { "192.168.", "310000" }, { "", "110000" }
        };

        static string Region(string ip)
        {
            return Regions.Where(r => (ip ?? "").StartsWith(r.Key)).OrderByDescending(r => r.Key.Length).First().Value;
        }
    }
}
