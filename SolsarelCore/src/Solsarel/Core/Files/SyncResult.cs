namespace Solsarel.Core.Files
{
    /// <summary>Outcome of a synchronization; SyncSuccesful is another name of Success.</summary>
    public enum SyncResult
    {
        Success = 0,
        SyncSuccesful = Success,
        SyncError = 1,
    }
}
