using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Solsarel.Core.Files;

namespace Solsarel.Cnc.Plasma
{
    /// <summary>
    /// A captured height-control debug log, saved as a ".plasmalog" file (see
    /// PlasmaGlobalProperties.ThcDebugFileExtensionDescriptor). Path is where it is written and is
    /// not part of the file.
    /// </summary>
    public class PlasmaThcDebugLog : IFileSerializableObject
    {
        [JsonIgnore]
        public string Path { get; set; }

        public DateTime StartTime { get; set; }

        public int SampleIntervalMs { get; set; }

        public List<PlasmaThcDebugLogSample> Samples { get; set; } = new List<PlasmaThcDebugLogSample>();
    }
}
