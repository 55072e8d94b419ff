/*
 * Holds a list of PlasmaConsumableUsage entries along with the type name and format version that
 * its JSON converter writes and checks again on read.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Solsarel.Tech.Plasma
{
    [JsonConverter(typeof(ConsumableUsageLogDataJsonConverter))]
    public class ConsumableUsageLogData
    {
        public const double FILE_VERSION = 1.0;
        public string TypeString => GetType().FullName;
        public double Version => FILE_VERSION;
        public List<PlasmaConsumableUsage> Entries { get; } = new List<PlasmaConsumableUsage>();
    }
}
