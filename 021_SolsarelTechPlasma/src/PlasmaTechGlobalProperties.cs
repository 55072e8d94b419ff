/*
 * Holds shared constants for plasma technology files: two global key names, a formatter that turns
 * milliseconds into hh:mm:ss, and the file-extension descriptors for three file types.
 */
namespace Solsarel.Tech.Plasma
{
	using System;
	using System.Collections.Generic;
	using Solsarel.Core.Files;

	public static class PlasmaTechGlobalProperties
	{
		public const string GLB_NAME_KEY = "name";
		public const string GLB_MANUFACTURER_KEY = "manufacturer";

		/// <summary>
		/// Milliseconds are cut down to whole seconds, and hours do not wrap at 24. For example,
		/// 3,725,000 ms is 3725 s, which gives 01:02:05. D2 only sets a minimum width, so 100 or
		/// more hours prints three digits.
		/// </summary>
		public static string GetTimerStringFromMilliseconds(Int64 milliseconds)
		{
			if (milliseconds == 0)
			{
				return "00:00:00";
			}

			var totalSeconds = milliseconds / 1000;

			int s = (int)(totalSeconds % 60);
			int m = (int)((totalSeconds / 60) % 60);
			int h = (int)(totalSeconds / 3600);

			return $"{h:D2}:{m:D2}:{s:D2}";
		}

		/// <summary>
		/// Each descriptor pairs a display description with a single file extension.
		/// </summary>
		public static FileExtensionDescriptor PlasmaTechRepoFileExtensionDescriptor = new FileExtensionDescriptor("SOLSAREL Plasma Technology File", new List<string> { ".jdptr" });
		public static FileExtensionDescriptor FileConsumableGroupAliasRepositoryFileExtensionDescriptor = new FileExtensionDescriptor("SOLSAREL Consumable Group Alias File", new List<string> { ".jdcgar" });
		public static FileExtensionDescriptor PlasmaConsumableUsageLogFileExtensionDescriptor = new FileExtensionDescriptor("SOLSAREL Consumable Usage Log File", new List<string> { ".jdclog" });
	}
}
