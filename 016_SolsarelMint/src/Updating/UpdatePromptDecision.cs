namespace Solsarel.Mint.Updating {
    /// <summary>
    /// Outcome of an update prompt.
    /// </summary>
    public enum UpdatePromptDecision {
        /// <summary>User chose Install.</summary>
        InstallNow = 0,
        /// <summary>User chose Later.</summary>
        RemindLater = 1,
        /// <summary>User chose Ignore this version.</summary>
        IgnoreVersion = 2,
    }
}
