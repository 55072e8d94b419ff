/*
 * Recognises NC programs from the GCM_XR12 post by scanning their comments for key/value pairs
 * split on '=' or ':'. If the value of a post key (Post, PostProcessor or Post Processor) equals
 * GCM_XR12, the program is recognised. A Post Version value is kept as text. Unrecognised programs
 * yield null. Recognised ones also get any plasma entry found in the comments, and are flagged for
 * attachment updates when their version is missing or below 1.0.
 */
using System;
using System.Collections.Generic;
using Solsarel.Cnc.Interp;
using Solsarel.Core;
using Solsarel.Tech.Plasma;

namespace Solsarel.Mint
{
    public class GcmXr12NcPostMetaDataProvider : INcPostMetaDataProvider
    {
        private static readonly string POST_NAME = "GCM_XR12".ToUpperInvariant();
        private static readonly string POST_KEY = "Post".ToUpperInvariant();
        private static readonly string POST_PROCESSOR_KEY = "PostProcessor".ToUpperInvariant();

        private static readonly string POST_PROCESSOR_SPACED_KEY = "Post Processor".ToUpperInvariant();


        private static readonly string POST_VERSION_KEY = "Post Version".ToUpperInvariant();

        // Programs without a post version, or older than this, need updating.
        private static readonly Version MINIMUM_SUPPORTED_VERSION = new Version(1, 0);

        private static readonly char[] ASSIGNMENT_OPERATORS = { '=', ':' };

        public NcPostMetaData? GetProgramMetaData(IEnumerable<string> programComments)
        {
            NcPostMetaData metaData = new()
            {
                AssignmentOperators = ASSIGNMENT_OPERATORS
            };

            Version? version = null;

            foreach (var comment in programComments)
            {
                // Comments that do not parse to a key/value pair are skipped.
                var kvp = comment.ParseForKvp(ASSIGNMENT_OPERATORS);

                if (kvp is not null)
                {
                    // Key and value are compared upper-cased, so 'post processor: gcm_xr12'
                    // matches.
                    string commentKey = kvp.Value.Key.ToUpperInvariant();

                    string commentValue = kvp.Value.Value.ToUpperInvariant();

                    // Try to parse to find post information
                    if (commentKey == POST_KEY ||
                        commentKey == POST_PROCESSOR_KEY ||
                        commentKey == POST_PROCESSOR_SPACED_KEY)
                    {
                        if (commentValue == POST_NAME)
                        {
                            metaData.PostName = POST_NAME;
                        }
                    }
                    else if (commentKey == POST_VERSION_KEY)
                    {
                        // The raw value is parsed with Version.TryParse, which needs at least
                        // major.minor, such as '1.2'. A later valid version comment replaces an
                        // earlier one.
                        if (Version.TryParse(kvp.Value.Value, out Version? parsedVersion))
                        {
                            version = parsedVersion;
                            metaData.Version = kvp.Value.Value;
                        }
                    }
                }
            }

            if(string.IsNullOrEmpty(metaData.PostName))
            {
                return null;
            }

            // The comments are enumerated a second time here, so the sequence must yield them
            // again.
            var plasmaEntry = PlasmaEntryReference.ParseFromComments(programComments, ASSIGNMENT_OPERATORS);

            if (plasmaEntry is not null)
            {
                metaData.MetaData.Add(plasmaEntry);
            }

            // We need to update.
            if (version == null || version < MINIMUM_SUPPORTED_VERSION)
            {
                metaData.NeedsAttachmentChangeUpdate = true;

                metaData.NeedsAttachmentVariableUpdate = true;
            }

            return metaData;
        }
    }
}
