namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// The kind of progress shown while a program is being prepared.
    /// </summary>
    public enum WorkspaceProgressState
    {
        Parsing,
        Uploading
    }
}
