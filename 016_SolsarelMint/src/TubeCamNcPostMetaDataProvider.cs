/*
 * Recognises programs from the Camalot or TubeCam post by scanning comments split on '=' only.
 * Keys must equal POST, POSTPROCESSOR or POST VERSION exactly, with no case folding. A post value
 * qualifies when it contains CAMALOT or TUBECAM, and either one records the post name as CAMALOT.
 * For a recognised program it also reads a two-part version, attaches any plasma entry and decides
 * whether attachment or rotary updates are needed; otherwise it returns null.
 */
using System.Collections.Generic;
using Solsarel.Cnc.Interp;
using Solsarel.Core;
using Solsarel.Tech.Plasma;

namespace Solsarel.Mint
{
    public class TubeCamNcPostMetaDataProvider : INcPostMetaDataProvider
    {
        private static readonly string POST_NAME = "Camalot".ToUpperInvariant();
        private static readonly string POST_NAME_TUBE = "TubeCam".ToUpperInvariant();

        private static readonly string POST_KEY = "Post".ToUpperInvariant();
        private static readonly string PP_KEY = "PostProcessor".ToUpperInvariant();
        private static readonly string POST_VER_KEY = "Post Version".ToUpperInvariant();

        public char[] AssignmentOperators = { '=' };

        /// <summary>
        /// When true, rotary inversion is never requested.
        /// </summary>
        private readonly bool isReversedRotary_;

        public TubeCamNcPostMetaDataProvider(bool isReversedRotary)
        {
            isReversedRotary_ = isReversedRotary;
        }

        public NcPostMetaData? GetProgramMetaData(IEnumerable<string> programComments)
        {
            NcPostMetaData metaData = new NcPostMetaData
            {
                AssignmentOperators = AssignmentOperators
            };
            int major = -1;
            int minor = -1;

            foreach (var comment in programComments)
            {
                var kvp = comment.ParseForKvp(AssignmentOperators);

                if (kvp is not null)
                {
                    if (kvp.Value.Key == POST_KEY || kvp.Value.Key == PP_KEY)
                    {
                        if (!kvp.Value.Value.Contains(POST_NAME))
                        {
                            if (!kvp.Value.Value.Contains(POST_NAME_TUBE))
                            {
                                continue;
                            }
                        }

                        metaData.PostName = POST_NAME;
                    }
                    else if (kvp.Value.Key == POST_VER_KEY)
                    {
                        if (ParseVersion(kvp.Value.Value, out major, out minor))
                        {
                            metaData.Version = kvp.Value.Value;
                        }
                    }
                }
            }

            if(!string.IsNullOrEmpty(metaData.PostName))
            {
                // For example, '1.6' or a missing version needs the update, while '1.7' and '2.0'
                // do not; '0.5' does not either, because only major 1 is checked.
                if (string.IsNullOrEmpty(metaData.Version) || (major == 1 && minor < 7))
                {
                    metaData.NeedsAttachmentChangeUpdate = true;
                }

                var plasmaEntry = PlasmaEntryReference.ParseFromComments(programComments, AssignmentOperators);

                if (plasmaEntry is not null)
                {
                    metaData.MetaData.Add(plasmaEntry);
                }

                // Major stays -1 when no version parsed, so unversioned programs and those below
                // 2.0 get inversion unless isReversedRotary_ was set.
                if (major < 2 && !isReversedRotary_)
                {
                    metaData.NeedsRotaryInversion = true;
                }

                return metaData;
            }

            return null;
        }

        /// <summary>
        /// Succeeds only for exactly two integer parts: '1.6' gives 1 and 6, while '1.6.2' or '1'
        /// fail.
        /// </summary>
        private bool ParseVersion(string input, out int major, out int minor)
        {
            // Two part versioning.
            var vArray = input.Split('.');

            major = -1;
            minor = -1;

            if (vArray.Length == 2 && int.TryParse(vArray[0], out major) && int.TryParse(vArray[1], out minor))
            {
                return true;
            }

            return false;
        }
    }
}
