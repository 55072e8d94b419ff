/*
 * Describes one named NC file as three titled properties: a filename, a flag for overriding a base
 * file, and the file's text.
 */
using System;

using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineSystemNcFileConfigJsonConverter))]
    public class MachineSystemNcFileConfig
    {
        public TitledProperty<String> Filename { get; }
        public TitledProperty<Boolean> OverrideBase { get; }
        public TitledProperty<String> FileContents { get; }

        public MachineSystemNcFileConfig(String filename, Boolean overrideBase, 
            String fileContents)
        {
            Filename = new TitledProperty<string>("System Filename", filename);
            OverrideBase = new TitledProperty<Boolean>("Override Base File", overrideBase);
            FileContents = new TitledProperty<String>("File Contents", fileContents);
        }

        /// <summary>
        /// Uses the placeholder name "New NC File" with empty contents; the JSON reader instead
        /// defaults a missing filename to an empty string.
        /// </summary>
        public static MachineSystemNcFileConfig GetDefaultConfig()
        {
            return new MachineSystemNcFileConfig("New NC File", false, String.Empty);
        }
    }
}
