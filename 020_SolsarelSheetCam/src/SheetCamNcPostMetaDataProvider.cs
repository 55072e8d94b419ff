/*
 * Recognizes NC programs from the SheetCam post by scanning comments for key/value pairs split on
 * '=' or ':', with keys and values compared in upper case. A "Post Processor" value containing
 * scpost marks the program, and a "Post Version" of the form major.minor is recorded. Only marked
 * programs get plasma entry metadata. They are also flagged for attachment updates when the
 * version is missing or below 4. Any other program returns null.
 */
using System;
using System.Collections.Generic;
using Solsarel.Cnc.Interp;
using Solsarel.Core;
using Solsarel.Tech.Plasma;

namespace Solsarel.SheetCam
{
	public class SheetCamNcPostMetaDataProvider : INcPostMetaDataProvider
	{
		private static readonly string POST_NAME = "SheetCam".ToUpperInvariant();
		private static readonly string POST_KEY = "Post Processor".ToUpperInvariant();
		private static readonly string POST_FILE_EXT = "scpost".ToUpperInvariant();
		private static readonly string POST_VER_KEY = "Post Version".ToUpperInvariant();
		private static readonly char[] SC_ASSIGNMENT_OPS = { '=', ':' };

		public NcPostMetaData GetProgramMetaData(IEnumerable<string> programComments)
		{
			var returnVal = new NcPostMetaData();
			// -1 means no version was parsed, which counts as below 4 later.
			var majorVersion = -1;
			var minorVersion = -1;

			foreach (var comment in programComments)
			{
				var possibleKvp = comment.ParseForKvp(SC_ASSIGNMENT_OPS);
				if (!possibleKvp.HasValue) continue;
				var postKey = possibleKvp.Value.Key.ToUpperInvariant();
				var postValue = possibleKvp.Value.Value.ToUpperInvariant();

				if (postKey == POST_KEY)
				{
					if (postValue.Contains(POST_FILE_EXT)) returnVal.PostName = POST_NAME;
				}
				else if (postKey == POST_VER_KEY)
				{
					if (ParseVersion(possibleKvp.Value.Value, out majorVersion, out minorVersion)) returnVal.Version = possibleKvp.Value.Value;
				}
			}

			if (!string.IsNullOrEmpty(returnVal.PostName))
			{
				var metaData = PlasmaEntryReference.ParseFromComments(programComments, SC_ASSIGNMENT_OPS);
				if (metaData != null) returnVal.MetaData.Add(metaData);

				if (string.IsNullOrEmpty(returnVal.Version) || majorVersion < 4)
				{
					returnVal.NeedsAttachmentChangeUpdate = true;
					returnVal.NeedsAttachmentVariableUpdate = true;
				}

				return returnVal;
			}

			return null;
		}

		/// <summary>
		/// "4.2" gives 4 and 2 and returns true. "4" or "4.2.1" fail the two-token check and leave
		/// both values at -1.
		/// </summary>
		private bool ParseVersion(string input, out int major, out int minor)
		{
			var tokens = input.Split('.');
			major = -1;
			minor = -1;
			if (tokens.Length == 2)
			{
				if (int.TryParse(tokens[0], out major) && int.TryParse(tokens[1], out minor))
				{
					return true;
				}
			}

			return false;
		}
	}
}
