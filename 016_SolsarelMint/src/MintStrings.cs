/*
 * Holds fixed menu-group keys and attachment labels used across the application. It also holds the
 * update location, which returns a runtime override when one is set and the default otherwise.
 */
using System;

namespace Solsarel.Mint {
	public static class MintStrings {
		public const string WorkspaceMenuGroup = "WORK_MENU";
		public const string MainMenuGroup = "MAIN_MENU";
		public const string FileMainMenuGroup = "FILE_MENU";

		public const string PlasmaTorchAttachmentDescription = "Plasma Torch";
		public const string SecondaryHeadAttachmentDescription = "Secondary Head";
		public const string SpindleAttachmentDescription = "Spindle";
		public const string DrillHead1AttachmentDescription = "Drill Head 1";
		public const string DrillHead2AttachmentDescription = "Drill Head 2";
		public const string DrillHead3AttachmentDescription = "Drill Head 3";
		public const string WorkProbeAttachmentDescription = "Work Probe";
		public static readonly string DefaultUpdateRemoteUrl = "https://updates.example/mint";

		private static string? updateRemoteUrlOverride_;

		public static string UpdateRemoteUrl {
			get {
				if (!string.IsNullOrWhiteSpace(updateRemoteUrlOverride_)) {
					return updateRemoteUrlOverride_;
				}

				return DefaultUpdateRemoteUrl;
			}
		}

		/// <summary>
		/// Null, empty or whitespace input clears the override, so UpdateRemoteUrl falls back to
		/// the default. Any other input is stored trimmed, so "  x  " is kept as "x".
		/// </summary>
		public static void SetUpdateRemoteUrlOverride(string? updateRemoteUrl) {
			updateRemoteUrlOverride_ = string.IsNullOrWhiteSpace(updateRemoteUrl) ? null : updateRemoteUrl.Trim();
		}
	}
}
