/*
 * Collects system NC files as a machine component section. It keeps three separate lists. Files
 * are given at construction and are read-only afterwards. Contributed files are replaced as a
 * whole through SetContributedFiles. Protected filenames are built up through AddProtectedFile.
 * Only Files is persisted by the JSON converter.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineSystemNcFilesConfigJsonConverter))]
    public class MachineSystemNcFilesConfig
        : IMachineComponentConfig
    {
        public String ComponentConfigTitle => "System NC Files";

        /// <summary>
        /// Int32.MinValue is the extreme value, placing this component at one end of any ordering
        /// by output priority.
        /// </summary>
        public Int32 ComponentOutputPriority => Int32.MinValue;

        /// <summary>
        /// The list itself is exposed and mutable. AddProtectedFile deduplicates by exact,
        /// case-sensitive string equality, but direct Add calls skip that check.
        /// </summary>
        public List<String> ProtectedFiles { get; } = new List<String>();

        private readonly List<MachineSystemNcFileConfig> files_ =
            new List<MachineSystemNcFileConfig>();
        /// <summary>
        /// Returns a read-only wrapper over files_, so callers cannot add or remove entries.
        /// </summary>
        public IReadOnlyCollection<MachineSystemNcFileConfig> Files => files_.AsReadOnly();

        private readonly List<MachineSystemNcFileConfig> contributedFiles_ =
            new List<MachineSystemNcFileConfig>();

        public IReadOnlyCollection<MachineSystemNcFileConfig> ContributedFiles =>
            contributedFiles_.AsReadOnly();

        public MachineSystemNcFilesConfig(
            IEnumerable<MachineSystemNcFileConfig> files = null)
        {
            // A null or empty sequence leaves Files empty. Entries are added in order, and
            // duplicates or null entries are kept as given.
            if (files != null)
            {
                foreach (var file in files)
                {
                    files_.Add(file);
                }
            }
        }

        public void AddProtectedFile(String fname)
        {
            if (!ProtectedFiles.Contains(fname))
            {
                ProtectedFiles.Add(fname);
            }
        }

        /// <summary>
        /// Replaces the whole contributed list rather than appending. Passing null clears it.
        /// </summary>
        public void SetContributedFiles(
            IEnumerable<MachineSystemNcFileConfig> files)
        {
            contributedFiles_.Clear();
            if (files != null)
            {
                contributedFiles_.AddRange(files);
            }
        }

        public static MachineSystemNcFilesConfig GetDefaultConfig()
        {
            return new MachineSystemNcFilesConfig();
        }
    }
}
