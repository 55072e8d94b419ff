namespace Solsarel.Mint.Updating {
    /// <summary>
    /// One user-facing changelog line.
    /// </summary>
    public interface IChangeLogEntry {
        /// <summary>
        /// Text of a single changelog entry shown to the user.
        /// </summary>
        string ChangeText { get; }
    }
}
